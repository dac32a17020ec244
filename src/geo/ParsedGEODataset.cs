/*
 * Collects a dataset's fields as it is parsed, using growable lists and raw text labels.
 * getDataset then turns them into a GEODataset with fixed arrays, a numeric matrix and enum types.
 * Labels are matched by case-insensitive prefix, and missing values get defaults. RowList and
 * AnnotationList are expected to run in parallel, and each DataList entry is a double array.
 */
using System;
using System.Collections;
using com.elvanex.array;
namespace com.elvanex.geo
{
public class ParsedGEODataset
{
  public string Id;
  public string Completeness;
  public string Description;
  public string ArrayTypeLabel;
  public int MaximumProbes;
  public string Order;
  public string Organism;
  public string PlatformId;
  public string ProbeType;
  public string UpdateDate;
  public string ValueType;
  public string SeriesId;
  public string Title;
  public int TotalSamples;
  public ArrayList HeadersList = new ArrayList();
  public ArrayList LibraryList = new ArrayList();
  public ArrayList RowList = new ArrayList();
  public ArrayList AnnotationList = new ArrayList();
  public ArrayList DataList = new ArrayList();
  public ParsedGEODataset()
  {
  }
  public GEODataset getDataset()
  {
      GEODataset ds = new GEODataset();
      //arrays
      ds.RowNames = new string[RowList.Count];
      Array.Copy(RowList.ToArray(),0,ds.RowNames,0,ds.RowNames.Length);
      // Annotations are kept only when they line up one-to-one with rows. Otherwise ds.Annotations
      // stays null.
      if(AnnotationList.Count==RowList.Count)
      {
          ds.Annotations = new string[AnnotationList.Count];
          Array.Copy(AnnotationList.ToArray(), 0, ds.Annotations, 0, ds.Annotations.Length);
      }
      ds.Headers = new string[HeadersList.Count];
      Array.Copy(HeadersList.ToArray(),0,ds.Headers,0,ds.Headers.Length);
      ds.Libraries = new string[LibraryList.Count];
      Array.Copy(LibraryList.ToArray(),0,ds.Libraries,0,ds.Libraries.Length);
      if (DataList != null && DataList.Count != 0)
      {// numgenes X numsamples
          // The first entry fixes the matrix height. Example: three entries of 100 values give
          // Data[100,3]. A later longer entry throws, and a shorter one leaves zeros in the rest
          // of its column.
          double[] testArr = (double[])DataList[0];
          ds.Data = new double[testArr.Length,DataList.Count];
          int c = 0;
          foreach (double[] d in DataList)
          {
              for (int s = 0; s < d.Length; s++)
              {
                  ds.Data[s, c] = d[s];
                  // NaN values are stored as 0 so later arithmetic never sees NaN.
                  if (Double.IsNaN(ds.Data[s, c]))
                      ds.Data[s, c] = 0;
              }
              c++;
          }
      }
      //second stage translation
      //platform types
      if (ArrayTypeLabel == null)
          ds.ArrayType = SampleType.UNKNOWN;
      else if (ArrayTypeLabel.ToLower().StartsWith("single channel"))
          ds.ArrayType = SampleType.SINGLE_CHANNEL;
      else if (ArrayTypeLabel.ToLower().StartsWith("dual channel") )
          ds.ArrayType = SampleType.DUAL_CHANNEL ;
      else if(ArrayTypeLabel.ToLower().StartsWith("sage"))
          ds.ArrayType = SampleType.SAGE;
      else
          ds.ArrayType = SampleType.UNKNOWN;
      //platform annotations
      if (ds.ArrayType == SampleType.SAGE)
      {
          // Decided by the first letter, ignoring case: N gives NlaIII, S gives Sau3A, and
          // anything else or null gives Other. Non-SAGE datasets keep the field's default.
          if (ProbeType == null)
              ds.ProbType = SAGEPROBETYPE.Other;
          else if (ProbeType.ToUpper().StartsWith("N"))
              ds.ProbType = SAGEPROBETYPE.NlaIII;
          else if (ProbeType.ToUpper().StartsWith("S"))
              ds.ProbType = SAGEPROBETYPE.Sau3A;
          else
              ds.ProbType = SAGEPROBETYPE.Other;
          // For SAGE data, an annotation identical to its row name is blanked, so only distinct
          // annotations remain.
          if (ds.Annotations != null && ds.Annotations.Length == ds.RowNames.Length)
          {
              for (int i = 0; i < ds.RowNames.Length; i++)
              {
                  if (ds.RowNames[i].Equals(ds.Annotations[i]))
                  {
                      ds.Annotations[i] = "";
                  }
              }
          }
      }
      //remaining types
      //arrays
      ds.RowNames = new string[RowList.Count];
      Array.Copy(RowList.ToArray(), 0, ds.RowNames, 0, ds.RowNames.Length);
      //simple stuff
      ds.Id = Id;
      ds.Completeness = Completeness;
      ds.Description = Description;
      ds.MaximumProbes = MaximumProbes;
      ds.Order = Order;
      ds.Organism = Organism;
      ds.PlatformId = PlatformId;
      ds.UpdateDate = UpdateDate;
      ds.ValueType = ValueType;
      ds.SeriesId = SeriesId;
      // A missing title falls back to the description, which may itself be null.
      if (Title != null)
          ds.Title = Title;
      else
          ds.Title = Description;
      ds.TotalSamples = TotalSamples;
      return ds;
  }
}
}
