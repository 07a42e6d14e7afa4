/*
 * Drives a progress panel for a long operation run on the UI thread: StartLengthyOperation shows
 * it, NextTask sets each task's range, TaskProgress advances it per item, and Finish hides it and
 * raises Finished. Callers poll Aborting between items; the abort link sets it and only Reset
 * clears it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Shows the progress of a lengthy operation, optionally with an abort link.
	/// </summary>
	public partial class ProgressControl : UserControl
	{
		bool _bAborting;
		string _stUnit;

		[Browsable (true)]
		public event EventHandler Finished;

		public ProgressControl ()
		{
			InitializeComponent ();
		}

		void _linkLabelAbort_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e)
		{
			_bAborting = true;
		}

		public void Finish ()
		{
			Visible = false;
			_lblTask.Text = _lblElement.Text = string.Empty;
			RaiseFinished ();
		}

		public void NextTask (string stTask, int nItemsTotal, string stItemsUnit)
		{
			if (stTask == null)
				throw new ArgumentNullException ("stTask");

			_lblTask.Text = stTask;
			// A marquee bar shows no position, so its range is left as it is.
			if (_progressBar.Style != ProgressBarStyle.Marquee)
			{
				_progressBar.Maximum = nItemsTotal;
				_progressBar.Minimum = 0;
				_progressBar.Value = 0;
			}
			_stUnit = stItemsUnit;
			Update ();
		}

		void RaiseFinished ()
		{
			if (Finished != null)
				Finished (this, EventArgs.Empty);
		}

		public void Reset ()
		{
			_bAborting = false;
		}

		public void StartLengthyOperation ()
		{
			Visible = true;
		}

		public void TaskProgress (string stItem)
		{
			TaskProgress (stItem, 1);
		}

		public void TaskProgress (string stItem, int nItemsCompletedIncrement)
		{
			string stText = string.Empty;
			if (stItem != null && stItem.Length > 0)
				stText = stItem;

			if (_progressBar.Style != ProgressBarStyle.Marquee)
			{
				// Example: item "a.txt", Value 2, increment 1, Maximum 10, unit "files" gives
				// "a.txt (3/10 files)".
				stText += string.Format (" ({0}/{1}", _progressBar.Value + nItemsCompletedIncrement, _progressBar.Maximum);
				if (_stUnit != null && _stUnit.Length > 0)
					stText += string.Format (" {0}", _stUnit);
				stText += ")";
			}
			_lblElement.Text = stText;

			// The bar moves only while Value lies in [Minimum, Maximum), and the new value is
			// clamped at Maximum.
			if (_progressBar.Style != ProgressBarStyle.Marquee && _progressBar.Minimum <= _progressBar.Value && _progressBar.Value < _progressBar.Maximum)
				_progressBar.Value = Math.Min (_progressBar.Value + nItemsCompletedIncrement, _progressBar.Maximum);

			// Pumps pending messages so the labels repaint and an abort click can set Aborting
			// while the caller's loop holds the UI thread.
			Application.DoEvents ();
		}

		[Browsable (true)]
		public bool Abortable
		{
			get { return _linkLabelAbort.Visible; }
			set { _linkLabelAbort.Visible = value; }
		}

		public bool Aborting
		{
			get { return _bAborting; }
		}

		[Browsable (true)]
		public ProgressBarStyle Style
		{
			get { return _progressBar.Style; }
			set { _progressBar.Style = value; }
		}
	}
}
