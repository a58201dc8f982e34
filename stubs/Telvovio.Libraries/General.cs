// Stand-in for the maker's Telvovio.General library: only the types that the client uses.
namespace Telvovio.General
{
  /// <summary>
  /// Progress callback: a display text or control token and a percentage; false asks to stop.
  /// </summary>
  public delegate bool ProcessFileDelegate(string text, int percent);
}

namespace Telvovio.General.ApplicationInterface
{
  /// <summary>
  /// Log sink of the security service; the client hands in none.
  /// </summary>
  public interface IGSecServiceLog
  {
  }
}
