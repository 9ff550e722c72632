using System.Diagnostics.CodeAnalysis;

namespace Migration
{
  [ExcludeFromCodeCoverage]
  public sealed class ConstantPair
  {
    /// <summary>
    /// Represents the key of the constant.
    /// </summary>
    public string Constkey { get; set; }

    /// <summary>
    /// Represents the value of the constant.
    /// </summary>
    public int ConstValue { get; set; }
  }
}
