// Stand-in for the outside utilities library's LStringBuilder: a string builder with the members
// that its callers use.
using System.Text;

namespace _3S.CoDeSys.Utilities
{
    public class LStringBuilder
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public LStringBuilder Append(string value)
        {
            _sb.Append(value);
            return this;
        }

        public LStringBuilder Append(char value)
        {
            _sb.Append(value);
            return this;
        }

        public LStringBuilder Insert(int index, char value)
        {
            _sb.Insert(index, value);
            return this;
        }

        public LStringBuilder Remove(int startIndex, int length)
        {
            _sb.Remove(startIndex, length);
            return this;
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
