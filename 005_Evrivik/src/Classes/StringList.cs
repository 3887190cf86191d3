/*
 * A string list that raises Changed after Add, Clear and DelimitedText assignment, unless
 * BeginUpdate has been called more often than EndUpdate. Contains and IndexOf compare with the
 * Comparison mode. DelimitedText joins the entries on Delimiter or splits a string on it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Evrivik.Classes
{
  public class StringList : List<string>
  {
    /// <summary>
    /// Nesting depth of BeginUpdate calls; OnChanged raises nothing while this is above zero.
    /// </summary>
    protected int updateLock;

    public StringList() :
      this(StringComparison.CurrentCulture)
    {
    }

    public char Delimiter = ';';

    public StringList(StringComparison comparison)
    {
      Comparison = comparison;
    }

    public event EventHandler Changed;

    public StringComparison Comparison;

    public void BeginUpdate()
    {
      updateLock++;
    }

    public void EndUpdate()
    {
      // An extra EndUpdate leaves the counter at zero instead of making it negative.
      if (updateLock > 0)
        updateLock--;
    }

    public new void Add(string text)
    {
      if (text == null)
        throw new ArgumentNullException("text");

      base.Add(text);
      OnChanged();
    }

    public new void Clear()
    {
      base.Clear();
      OnChanged();
    }

    public bool Contains(string text)
    {
      // With the default CurrentCulture mode, "abc" does not match "ABC".
      return Exists(delegate(string s)
      {
        return String.Equals(text, s, Comparison);
      });
    }

    public new int IndexOf(string text)
    {
      // Returns the first matching index, or -1 when nothing matches.
      return FindIndex(delegate(string s)
      {
        return String.Equals(text, s, Comparison);
      });
    }

    public string DelimitedText
    {
      get 
      {
        StringBuilder b = new StringBuilder();
        // For example, ["a","b"] gives "a;b", and an empty list gives "".
        for (int i = 0; i < Count; i++)
        {
          b.Append(this[i]);
          if (i < Count - 1)
            b.Append(Delimiter);
        }
        return b.ToString();
      }

      set
      {
        if (value == null)
        {
          Clear();
          return;
        }

        // Empty pieces are kept, so "a;;b" gives three entries and "" gives one empty entry.
        string[] texts = value.Split(Delimiter);
        // Holds back the event from each Add, so a single Changed follows at the end.
        BeginUpdate();
        try
        {
          Clear();
          foreach (string text in texts)
            Add(text);
        }
        finally
        {
          EndUpdate();
        }
        OnChanged();
      }
    }

    protected virtual void OnChanged()
    {
      if ((updateLock == 0) && (Changed != null))
        Changed(this, new EventArgs());
    }
  }
}
