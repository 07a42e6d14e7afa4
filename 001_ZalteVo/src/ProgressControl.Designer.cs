namespace ZalteVo
{
	partial class ProgressControl
	{
		System.Windows.Forms.Label _lblElement;
		System.Windows.Forms.Label _lblTask;
		System.Windows.Forms.LinkLabel _linkLabelAbort;
		System.Windows.Forms.ProgressBar _progressBar;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}

		void InitializeComponent ()
		{
			_lblTask = new System.Windows.Forms.Label ();
			_progressBar = new System.Windows.Forms.ProgressBar ();
			_linkLabelAbort = new System.Windows.Forms.LinkLabel ();
			_lblElement = new System.Windows.Forms.Label ();
			SuspendLayout ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (ProgressControl));
			// 
			// _lblTask
			// 
			resources.ApplyResources (_lblTask, "_lblTask");
			_lblTask.Name = "_lblTask";
			// 
			// _progressBar
			// 
			resources.ApplyResources (_progressBar, "_progressBar");
			_progressBar.Name = "_progressBar";
			// 
			// _linkLabelAbort
			// 
			resources.ApplyResources (_linkLabelAbort, "_linkLabelAbort");
			_linkLabelAbort.Name = "_linkLabelAbort";
			_linkLabelAbort.TabStop = true;
			_linkLabelAbort.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler (_linkLabelAbort_LinkClicked);
			// 
			// _lblElement
			// 
			resources.ApplyResources (_lblElement, "_lblElement");
			_lblElement.Name = "_lblElement";
			// 
			// ProgressControl
			// 
			Controls.Add (_lblElement);
			Controls.Add (_linkLabelAbort);
			Controls.Add (_progressBar);
			Controls.Add (_lblTask);
			Name = "ProgressControl";
			resources.ApplyResources (this, "$this");
			ResumeLayout (false);
		}
	}
}
