using System.Linq;
using System.Text;

namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Lays the typed characters into Mask, where each X takes one character and the other
    /// characters are written as they stand, e.g. "XX/XX/XXXX" turns "05032010" into
    /// "05/03/2010". Text beyond the mask is dropped; a literal is written only when more input
    /// follows it, so deleting works.
    /// </summary>
    public class EntryMaskBehavior : EntryTextBehavior
    {
        public string Mask { get; set; }

        /// <summary>
        /// Which typed characters the mask keeps (any, here).
        /// </summary>
        protected virtual bool Accepts(char c)
        {
            return true;
        }

        protected override string Format(string text)
        {
            if (string.IsNullOrEmpty(Mask))
            {
                return text;
            }

            char[] input = text.Where(c => (c == 'X' || Mask.IndexOf(c) < 0) && Accepts(c)).ToArray();
            var result = new StringBuilder();
            int next = 0;
            foreach (char m in Mask)
            {
                if (next >= input.Length)
                {
                    break;
                }
                result.Append(m == 'X' ? input[next++] : m);
            }
            return result.ToString();
        }
    }
}
