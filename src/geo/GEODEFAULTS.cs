/*
 * Holds the shared temp directory setting and maps GEO accession prefixes to download URLs and
 * cache type names. TEMPDIR is static, so a setTempDir call affects every caller of GetTempFile.
 */
using System.IO;

namespace com.elvanex.geo
{
public class GEODEFAULTS
{
    /// <summary>
    /// The default is created on disk only when setTempDir or getTempDir runs.
    /// </summary>
    protected static string TEMPDIR="c:\\tmp";
    public static void setTempDir(string name)
    {
        if(!Directory.Exists(name))
            Directory.CreateDirectory(name);
        TEMPDIR = name;
    }
  public static string getTempDir()
  {
        if(!Directory.Exists(TEMPDIR))
        Directory.CreateDirectory(TEMPDIR);
    return TEMPDIR;
  }
    /// <summary>
    /// Keeps only the file name part of the argument and places it in TEMPDIR. If that name is
    /// taken, a counter goes before the extension: data_log.txt becomes data_log1.txt, then
    /// data_log2.txt. Neither the file nor the directory is created here.
    /// </summary>
    public static string GetTempFile(string file)
    {
        FileInfo test = new FileInfo(file);
        string newname = TEMPDIR+"\\"+test.Name;
        if (File.Exists(newname))
        {
            FileInfo ntest = new FileInfo(newname);
            string ext = ntest.Extension;
            string fn = ntest.FullName.Substring(0, ntest.FullName.Length - ext.Length);
            int count = 1;
            newname = fn + count + ext;
            while (File.Exists(newname))
            {
                count++;
                newname = fn + count + ext;
            }
        }
        return newname;
    }
    public static string GetUrl(string name)
    {
        string ret=null;
        // The name is upper-cased before matching, so gse12 maps too. A name with no known prefix
        // returns null.
        name = name.ToUpper();
        if(name.StartsWith("GSE"))
            ret = "ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_series/"+name+"/"+name+"_family.soft.gz";
        else if(name.StartsWith("GDS"))
            ret = "ftp://ftp.ncbi.nih.gov/pub/geo/data/gds/soft_gz/"+name+".soft.gz";
        else if(name.StartsWith("GPL"))
            ret = "http://www.ncbi.nlm.nih.gov/geo/query/acc.cgi?targ=gpl&form=text&view=full&acc="+name;
        return ret;
    }
    public static string GetType(string name)
    {
        string ret=null;
        // This match is case-sensitive, unlike GetUrl. GSE maps to "sample", and unmatched names
        // give null.
        if(name.StartsWith("GSE"))
            ret="sample";
        else if(name.StartsWith("GDS"))
            ret="dataset";
        else if(name.StartsWith("GPL"))
            ret="platform";
        return ret;
    }
}
}
