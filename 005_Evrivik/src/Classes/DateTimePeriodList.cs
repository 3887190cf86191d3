/*
 * Supplies three lists that pair DateTimePeriod values with display captions from Strings, for a
 * caller to choose a period from. Each list is built the first time its property is read, and that
 * same instance is returned from then on. All three start with the same five entries: Date, Day,
 * Week, Month, Year. AllList then adds All, and LastList adds Last.
 */
using System.Collections.Generic;

namespace Evrivik.Classes
{
  public static class DateTimePeriodList
  {
    /// <summary>
    /// The value and caption are set only by the constructor and exposed through read-only
    /// properties.
    /// </summary>
    public class Pair
    {
      private DateTimePeriod value;
      private string caption;

      public Pair(DateTimePeriod value, string caption)
      {
        this.value = value;
        this.caption = caption;
      }

      public DateTimePeriod Value
      {
        get { return value; }
      }

      public string Caption
      {
        get { return caption; }
      }
    }

    /// <summary>
    /// A named subclass with no members of its own, used as the type the properties return.
    /// </summary>
    public class List : System.Collections.Generic.List<Pair>
    {
    }

    private static List basicList;
    public static List BasicList
    {
      get
      {
        // Built only on the first read; the instance is then shared, so an Add or Remove by one
        // caller is seen by every later caller.
        if (basicList == null)
        {
          basicList = new List();
          // Captions are read from Strings once, when the list is built, and are not read again.
          basicList.Add(new Pair(DateTimePeriod.Date, Strings.DateFrom));
          basicList.Add(new Pair(DateTimePeriod.Day, Strings.Day));
          basicList.Add(new Pair(DateTimePeriod.Week, Strings.WeekFrom));
          basicList.Add(new Pair(DateTimePeriod.Month, Strings.Month));
          basicList.Add(new Pair(DateTimePeriod.Year, Strings.Year));
        }
        return basicList;
      }
    }

    private static List allList;
    public static List AllList
    {
      get 
      {
        if (allList == null)
        {
          allList = new List();
          allList.Add(new Pair(DateTimePeriod.Date, Strings.DateFrom));
          allList.Add(new Pair(DateTimePeriod.Day, Strings.Day));
          allList.Add(new Pair(DateTimePeriod.Week, Strings.WeekFrom));
          allList.Add(new Pair(DateTimePeriod.Month, Strings.Month));
          allList.Add(new Pair(DateTimePeriod.Year, Strings.Year));
          // The only entry that differs from BasicList.
          allList.Add(new Pair(DateTimePeriod.All, Strings.All));
        }
        return allList;
      }
    }

    private static List lastList;
    public static List LastList
    {
      get
      {
        if (lastList == null)
        {
          lastList = new List();
          lastList.Add(new Pair(DateTimePeriod.Date, Strings.DateFrom));
          lastList.Add(new Pair(DateTimePeriod.Day, Strings.Day));
          lastList.Add(new Pair(DateTimePeriod.Week, Strings.WeekFrom));
          lastList.Add(new Pair(DateTimePeriod.Month, Strings.Month));
          lastList.Add(new Pair(DateTimePeriod.Year, Strings.Year));
          // The only entry that differs from BasicList.
          lastList.Add(new Pair(DateTimePeriod.Last, Strings.Last));
        }
        return lastList;
      }
    }
  }
}
