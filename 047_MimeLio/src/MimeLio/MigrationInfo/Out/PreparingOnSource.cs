/*
 * Message with command PreparingOnSource and message ID MigrationInfo that also holds the old PC's
 * hostname and model as settable strings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.Out
{
  [ExcludeFromCodeCoverage]
  public class PreparingOnSource : MessageBase
  {
    string _hostnameOfOldPC;
    string _modelOfOldPC;

    public PreparingOnSource(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "PreparingOnSource";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    /// <summary>
    /// Virtual, so a subclass can override how the hostname is read or stored; the backing field is
    /// null until set.
    /// </summary>
    public virtual string HostnameOfOldPC
    {
      get
      {
        return _hostnameOfOldPC;
      }

      set
      {
        _hostnameOfOldPC = value;
      }
    }

    public virtual string ModelOfOldPC
    {
      get
      {
        return _modelOfOldPC;
      }

      set
      {
        _modelOfOldPC = value;
      }
    }

    /// <summary>
    /// The summary leaves out HostnameOfOldPC and ModelOfOldPC, so its text has the same shape as
    /// the payload-free Status and PreparedOnSource messages.
    /// </summary>
    public override string ToString()
    {
      StringBuilder strBldr;

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
