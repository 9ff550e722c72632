// Namespace DcAssistantSystem.Text is used only by 035's packets; no part declares it.
namespace DcAssistantSystem.Text
{
    using System.Text;

    /// <summary>StringBuilder helpers the packets' ToString methods call.</summary>
    public static class StringBuilderExtension
    {
        public static StringBuilder GetStringBuilder(int capacity)
        {
            return new StringBuilder(capacity);
        }

        public static string ToStringAndClear(this StringBuilder builder)
        {
            string text = builder.ToString();
            builder.Clear();
            return text;
        }
    }
}
