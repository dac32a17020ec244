/*
 * Plain data holder for a GEO database's descriptive fields, with no behavior of its own.
 */
namespace com.elvanex.geo
{
public class GEODatabase
{
    public string Id;
    public string Name;
    public string Institute;
    public string WebLink;
    public string Email;
    public string Reference;
    public GEODatabase()
  {
  }
}
}
