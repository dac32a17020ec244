/*
 * Parser-side database record whose getDatabase falls back to Name when Id is null or empty.
 */
namespace com.elvanex.geo
{
public class ParsedGEODatabase : GEODatabase
{
    public ParsedGEODatabase()
  {
  }
    public GEODatabase getDatabase()
    {
        if(Id==null||Id.Length==0)
            Id = Name;
        return this;
    }
}
}
