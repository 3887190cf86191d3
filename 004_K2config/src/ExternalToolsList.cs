/*
 * Keeps a list of external tools and stores it in a Settings section: first a count, then one
 * entry per tool under an indexed name. It can also load from another list by cloning each item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Evrivik.Classes;

namespace K2config {
  internal class ExternalToolsList : List<ExternalTool> {
    const string ParameterCount = "Count";
    const string ParameterItem_Format = "Tool[{0}]";

    public const string DefaultFileName = "tools.xml";
    public const string DefaultSectionName = "ExternalTools";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetPath(String path) {
      // Joins the given folder with the tools file name.
      return Path.Combine(path, Literals.ToolsFileName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ExternalToolsList() {
    }

    /// <summary>
    /// The invariant culture keeps index digits the same under every locale, so names written by
    /// SaveTo match those read by LoadFrom.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    string GetParameterName(Int32 Index) {
      return String.Format(CultureInfo.InvariantCulture, Literals.ParameterItemFormat, Index);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveTo(Settings settings, String SectionName) {
      if (settings == null) {
        throw new ArgumentNullException(Literals.SaveToSettingsParamName);
      }
      if (SectionName == null) {
        throw new ArgumentNullException(Literals.SaveToSectionNameParamName);
      }
      // Writes the count first. LoadFrom reads exactly that many entries, indices 0 to Count-1.
      settings.SetInteger(SectionName, Literals.SaveToCountParameter, Count);
      for (int i = 0; i < Count; i++) {
        string ParameterName = GetParameterName(i);
        this[i].SaveTo(settings, SectionName, ParameterName);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadFrom(Settings settings, String SectionName) {
      if (settings == null) {
        throw new ArgumentNullException(Literals.LoadFromSettingsParamName);
      }
      if (SectionName == null) {
        throw new ArgumentNullException(Literals.LoadFromSectionNameParamName);
      }
      // Both null checks run before Clear, so bad arguments leave the current list untouched.
      Clear();
      // A missing count reads as 0, which leaves the list empty.
      int MaxCount = settings.GetInteger(SectionName, Literals.LoadFromCountParameter, 0);
      for (int i = 0; i < MaxCount; i++) {
        ExternalTool Tool = new ExternalTool();
        string ParameterName = GetParameterName(i);
        Tool.LoadFrom(settings, SectionName, ParameterName);
        this.Add(Tool);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadFrom(ExternalToolsList SourceList) {
      if (SourceList == null) {
        throw new ArgumentNullException(Literals.SourceListParamName);
      }
      Clear();
      for (int i = 0; i < SourceList.Count; i++) {
        // Adds each source item's Clone() result, not the item itself.
        base.Add(SourceList[i].Clone());
      }
    }
  }

}
