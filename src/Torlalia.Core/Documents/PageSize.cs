namespace Torlalia.Core.Documents;

/// <summary>Standard ISO paper sizes.</summary>
public enum PageSize
{
    /// <summary>
    /// A4 is the default value; the sizes are listed from smallest to largest.
    /// </summary>
    A4,
    A3,
    A2,
    A1,
    A0,
}
