/*
 * Generates C# source for a configuration definition and compiles it in memory.
 * GenerateDefinitionSource opens a namespace named after the definition's Type and emits one class
 * per item of every section through GenerateItemClassSource. Each item class has a backing field
 * and property per supported parameter, and a private Set that loads them from a ConfObject. It
 * also has static VisibilityTest and RangeCheckTest dispatchers that call per-parameter methods
 * whose bodies are the item's condition text inserted verbatim. CompileDefinition passes that
 * source to the CSharp CodeDom provider, and the name helpers rebuild the namespace and class
 * names the generated code uses.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Text;
using System.Globalization;
using System.Reflection;

namespace Evrivik.Config5 {
    /// <summary>
    /// ConfDefinition compilation class.
    /// </summary>
    public static class ConfClassGenerator {
        /// <summary>
        /// Root of every generated namespace; GenerateDefinitionSource appends the definition name
        /// to it.
        /// </summary>
        internal static readonly string Namespace = "Evrivik.Config5";
        /// <summary>
        /// Names of the two static methods emitted in every item class, kept in fields so the
        /// emitted name and any lookup by these fields agree.
        /// </summary>
        internal static readonly string MethodVisibilityTest = "VisibilityTest";
        internal static readonly string MethodRangeCheckTest = "RangeCheckTest";

        /// <summary>
        /// Gives "Definition_" plus the definition's Type, e.g. Type 3 gives "Definition_3", which
        /// becomes the last namespace segment.
        /// </summary>
        internal static string GetDefinitionName(ConfDefinition Definition) {
            if (Definition == null) {
                throw new ArgumentNullException();
            }

            return string.Format(CultureInfo.InvariantCulture,
                "Definition_{0}", Definition.Type);
        }

        /// <summary>
        /// Builds the item class name from section and item addresses only, e.g. section 2, item 5
        /// gives "Section_2_Item_5"; the definition Type is not part of the name, so only the
        /// namespace tells definitions apart.
        /// </summary>
        internal static string GetConfItemName(ConfItem Item) {
            if (Item == null) {
                throw new ArgumentNullException();
            }

            // Both links are needed because the name uses the section address, and the generated
            // Set bakes in section and definition values.
            if (Item.Section == null || Item.Section.Definition == null) {
                throw new ArgumentException();
            }

            return string.Format(CultureInfo.InvariantCulture,
                "Section_{1}_Item_{2}", Item.Section.Definition.Type, Item.Section.Address, Item.Address);
        }

        /// <summary>
        /// Example: "Evrivik.Config5.Definition_3.Section_2_Item_5", matching the namespace and
        /// class that GenerateDefinitionSource emits.
        /// </summary>
        internal static string GetConfItemFullName(ConfItem Item) {
            if (Item == null) {
                throw new ArgumentNullException();
            }

            if (Item.Section == null || Item.Section.Definition == null) {
                throw new ArgumentException();
            }

            // No culture is passed here, but all three arguments are already strings, so the
            // output does not depend on culture.
            return string.Format("{0}.{1}.{2}",
                Namespace, GetDefinitionName(Item.Section.Definition), GetConfItemName(Item));
        }

        /// <summary>
        /// Only these six types get a field, a property and a Set assignment; parameters of other
        /// types are left out of the class, but the visibility and range loops do not filter by
        /// type, so they can still have condition methods.
        /// </summary>
        internal static bool IsSupportedParameterType(ConfParameterType type) {
            return (type == ConfParameterType.Integer)
                || (type == ConfParameterType.Float)
                || (type == ConfParameterType.Binary)
                || (type == ConfParameterType.VarBinary)
                || (type == ConfParameterType.String)
                || (type == ConfParameterType.VarString);
        }

        /// <summary>
        /// Replaces every character that is not an ASCII letter, digit or underscore with '_', and
        /// a leading digit as well, e.g. "2nd-gain" becomes "_nd_gain"; null returns null and an
        /// empty string stays empty.
        /// </summary>
        private static string ConvertToCSharpIdentifier(string value) {
            if (value != null) {
                StringBuilder builder = new StringBuilder(value);

                // The first character may not be a digit, so it must be a letter or underscore.
                if (builder.Length > 0 && "_ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".IndexOf(builder[0]) < 0) {
                    builder[0] = '_';
                }

                for (int i = 1; i < builder.Length; i++) {
                    if ("0123456789".IndexOf(builder[i]) < 0
                        && "_ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".IndexOf(builder[i]) < 0) {
                        builder[i] = '_';
                    }
                }

                return builder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Maps a parameter to the C# type of its field: integers by AlignedSize to unsigned types
        /// of 1, 2, 4 or 8 bytes, floats to float or double by size 4 or 8, both string kinds to
        /// string and both binary kinds to byte[]. Any other size or type throws ArgumentException,
        /// which escapes from GenerateDefinitionSource and CompileDefinition.
        /// </summary>
        private static string GetParameterType(ConfParameter Parameter) {
            if (Parameter == null) {
                throw new ArgumentNullException();
            }

            switch (Parameter.Type) {

                case ConfParameterType.Integer:
                    switch (Parameter.AlignedSize) {
                        case 1:
                            return "byte";
                        case 2:
                            return "ushort";
                        case 4:
                            return "uint";
                        case 8:
                            return "ulong";
                        default:
                            throw new ArgumentException(string.Format("Unsupported integer size = {0}", Parameter.AlignedSize));
                    }

                case ConfParameterType.Float:
                    switch (Parameter.AlignedSize) {
                        case 4:
                            return "float";
                        case 8:
                            return "double";
                        default:
                            throw new ArgumentException(string.Format("Unsupported float size = {0}", Parameter.AlignedSize));
                    }

                case ConfParameterType.VarString:
                case ConfParameterType.String:
                    return "string";

                case ConfParameterType.VarBinary:
                case ConfParameterType.Binary:
                    return "byte[]";

                default:
                    throw new ArgumentException(string.Format("Unsupported parameter type = {0}", Parameter.Type));
            }
        }

        /// <summary>
        /// A null item yields an empty string. Otherwise the class is emitted in a fixed order:
        /// fields, properties, Set, the visibility dispatcher and its methods, then the range
        /// dispatcher and its methods.
        /// </summary>
        private static string GenerateItemClassSource(ConfItem Item) {
            if (Item == null) {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();

            result.AppendLine(string.Format("public class {0}", GetConfItemName(Item)));
            result.AppendLine("{");

            // Fields take the "@_" prefix and properties "@", so the verbatim prefix lets a
            // parameter named like a C# keyword still compile.
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (ConfClassGenerator.IsSupportedParameterType(Parameter.Type)) {
                    result.AppendLine(string.Format(
                        "    private {0} @_{1};",
                        GetParameterType(Parameter), ConvertToCSharpIdentifier(Parameter.Name)));
                }
            }

            result.AppendLine();

            // Each property simply wraps its field, e.g. parameter "gain" gives field @_gain and
            // property @gain.
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (ConfClassGenerator.IsSupportedParameterType(Parameter.Type)) {

                    result.AppendLine(string.Format("    public {0} @{1}", GetParameterType(Parameter), ConvertToCSharpIdentifier(Parameter.Name)));
                    result.AppendLine("    {");
                    result.AppendLine("        get");
                    result.AppendLine("        {");
                    result.AppendLine(string.Format("            return @_{0};",
                        ConvertToCSharpIdentifier(Parameter.Name)));
                    result.AppendLine("        }");
                    result.AppendLine("        set");
                    result.AppendLine("        {");
                    result.AppendLine(string.Format("            @_{0} = value;",
                        ConvertToCSharpIdentifier(Parameter.Name)));
                    result.AppendLine("        }");
                    result.AppendLine("    }");
                    result.AppendLine();
                }
            }

            #region Set

            // The generated Set compares the object's item address, section address and definition
            // Type with literals baked in from this item, and throws ArgumentException on a
            // mismatch or a missing link, so an instance only ever loads objects of its own item.
            result.AppendLine("    private void Set(ConfObject Object)");
            result.AppendLine("    {");
            result.AppendLine("        if (Object == null)");
            result.AppendLine("            throw new ArgumentNullException();");
            result.AppendLine(
                string.Format(CultureInfo.InvariantCulture,
                "        if (Object.Item == null || Object.Item.Address != {0}",
                Item.Address));
            result.AppendLine(
                string.Format(CultureInfo.InvariantCulture,
                "                || Object.Item.Section == null || Object.Item.Section.Address != {0}",
                Item.Section.Address));
            result.AppendLine(
                string.Format(CultureInfo.InvariantCulture,
                "                || Object.Item.Section.Definition == null || Object.Item.Section.Definition.Type != {0})",
                Item.Section.Definition.Type));
            result.AppendLine("            throw new ArgumentException();");
            result.AppendLine();

            // Values are read from Object.Values by Parameter.Id; e.g. a 2-byte integer named
            // "gain" with Id 4 gives "@gain = (ushort)Object.Values[4].ULongValue;", with floats
            // read from FloatValue and strings from TextValue.
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (ConfClassGenerator.IsSupportedParameterType(Parameter.Type)) {
                    switch (Parameter.Type) {
                        case ConfParameterType.Integer:
                            result.AppendLine(
                                string.Format(CultureInfo.InvariantCulture,
                                "        @{0} = ({1})Object.Values[{2}].ULongValue;",
                                ConvertToCSharpIdentifier(Parameter.Name), GetParameterType(Parameter), Parameter.Id));
                            break;

                        case ConfParameterType.Float:
                            result.AppendLine(
                                string.Format(CultureInfo.InvariantCulture,
                                "        @{0} = ({1})Object.Values[{2}].FloatValue;",
                                ConvertToCSharpIdentifier(Parameter.Name), GetParameterType(Parameter), Parameter.Id));
                            break;

                        case ConfParameterType.VarString:
                        case ConfParameterType.String:
                            result.AppendLine(
                                string.Format(CultureInfo.InvariantCulture,
                                "        @{0} = Object.Values[{1}].TextValue;",
                                ConvertToCSharpIdentifier(Parameter.Name), Parameter.Id));
                            break;

                        case ConfParameterType.VarBinary:
                        case ConfParameterType.Binary:
                            // The local is named after the Id so several binary parameters can be
                            // declared in the same Set body without clashing.
                            string localValueName = string.Format(CultureInfo.InvariantCulture, "value{0}", Parameter.Id);
                            result.AppendLine();
                            result.AppendLine(
                                string.Format(CultureInfo.InvariantCulture,
                                "        ConfValue {0} = Object.Values[{1}];",
                                localValueName, Parameter.Id));
                            // The array is always allocated and the copy runs only for a positive
                            // DataLength, so a zero-length value gives an empty array rather than
                            // null.
                            result.AppendLine(string.Format(@"        @{0} = new byte[{1}.DataLength];",
                                ConvertToCSharpIdentifier(Parameter.Name), localValueName));
                            result.AppendLine(string.Format(@"        if ({0}.DataLength > 0)",
                                     localValueName));
                            result.AppendLine(string.Format(@"             Array.Copy({0}.Data, @{1}, {0}.DataLength);",
                                localValueName,
                                ConvertToCSharpIdentifier(Parameter.Name)));
                            result.AppendLine();
                            break;

                        default:
                            break;
                    }
                }
            }

            result.AppendLine("    }");
            result.AppendLine();

            #endregion

            #region Visibility

            // The generated VisibilityTest switches on Parameter.Id. Each case creates a fresh
            // instance and calls that parameter's test method. A null argument or an Id without a
            // condition returns false, and an item with no conditions at all gets a body that just
            // returns false.
            result.AppendLine(string.Format("    public static bool {0}(ConfObject Object, ConfParameter Parameter)", MethodVisibilityTest));
            result.AppendLine("    {");

            StringBuilder cases = new StringBuilder();
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                // An entry that is null or empty in VisibilityConditions for this Id produces
                // neither a case nor a method.
                if (!string.IsNullOrEmpty(Item.VisibilityConditions[Parameter.Id])) {
                    cases.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "            case {0}:", Parameter.Id));
                    cases.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "                return new {0}().Parameter_{1}_VisibilityTest(Object);",
                        GetConfItemName(Item), Parameter.Id));
                }
            }

            if (cases.Length > 0) {
                result.AppendLine("        if (Parameter == null || Object == null)");
                result.AppendLine("            return false;");
                result.AppendLine();

                result.AppendLine("        switch (Parameter.Id)");
                result.AppendLine("        {");
                // The cases are collected first so the null check and switch are emitted only when
                // at least one condition exists.
                result.Append(cases.ToString());
                result.AppendLine("            default:");
                result.AppendLine("                return false;");
                result.AppendLine("        }");
            }
            else {
                result.AppendLine("        return false;");
            }

            result.AppendLine("    }");
            result.AppendLine();

            // Each test method starts with Result false, calls Set so the properties hold the
            // object's values, then runs the condition text as statements; that text is expected
            // to assign Result from the properties, otherwise the parameter stays hidden.
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (!string.IsNullOrEmpty(Item.VisibilityConditions[Parameter.Id])) {
                    result.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "    private bool Parameter_{0}_VisibilityTest(ConfObject Object)", Parameter.Id));
                    result.AppendLine("    {");
                    result.AppendLine("        bool Result = false;");
                    result.AppendLine("        Set(Object);");
                    result.AppendLine();
                    result.AppendLine(Item.VisibilityConditions[Parameter.Id]);
                    result.AppendLine();
                    result.AppendLine("        return Result;");
                    result.AppendLine("    }");
                }
            }

            #endregion

            #region RangeCheck

            // RangeCheckTest mirrors VisibilityTest with the opposite default: null arguments, Ids
            // without a condition and items with no conditions all return true.
            result.AppendLine(string.Format("    public static bool {0}(ConfObject Object, ConfParameter Parameter)", MethodRangeCheckTest));
            result.AppendLine("    {");

            // The builder is replaced so visibility cases do not leak into the range switch.
            cases = new StringBuilder();
            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (!string.IsNullOrEmpty(Item.RangeCheckConditions[Parameter.Id])) {
                    cases.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "            case {0}:", Parameter.Id));
                    cases.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "                return new {0}().Parameter_{1}_RangeCheckTest(Object);",
                        GetConfItemName(Item), Parameter.Id));
                }
            }

            if (cases.Length > 0) {
                result.AppendLine("        if (Parameter == null || Object == null)");
                result.AppendLine("            return true;");
                result.AppendLine();

                result.AppendLine("        switch (Parameter.Id)");
                result.AppendLine("        {");
                result.Append(cases.ToString());
                result.AppendLine("            default:");
                result.AppendLine("                return true;");
                result.AppendLine("        }");
            }
            else {
                result.AppendLine("        return true;");
            }

            result.AppendLine("    }");
            result.AppendLine();

            foreach (ConfParameter Parameter in Item.OrderedParameters) {
                if (!string.IsNullOrEmpty(Item.RangeCheckConditions[Parameter.Id])) {
                    result.AppendLine(
                        string.Format(CultureInfo.InvariantCulture,
                        "    private bool Parameter_{0}_RangeCheckTest(ConfObject Object)", Parameter.Id));
                    result.AppendLine("    {");
                    // Result starts true, so a range condition that never assigns it lets the
                    // value pass.
                    result.AppendLine("        bool Result = true;");
                    result.AppendLine("        Set(Object);");
                    result.AppendLine();
                    result.AppendLine(Item.RangeCheckConditions[Parameter.Id]);
                    result.AppendLine();
                    result.AppendLine("        return Result;");
                    result.AppendLine("    }");
                }
            }

            #endregion

            result.AppendLine("}");

            return result.ToString();
        }

        /// <summary>
        /// Requires a valid definition, otherwise ArgumentException. Emits the usings the classes
        /// need, the namespace "Evrivik.Config5.Definition_&lt;Type&gt;", then one class per item
        /// in section order and item order.
        /// </summary>
        public static string GenerateDefinitionSource(ConfDefinition Definition) {
            if (Definition == null) {
                throw new ArgumentNullException();
            }

            if (!Definition.IsValid) {
                throw new ArgumentException();
            }

            StringBuilder result = new StringBuilder();

            result.AppendLine("using System;");
            result.AppendLine("using Evrivik.Config5;");
            result.AppendLine();
            result.AppendLine(string.Format(CultureInfo.InvariantCulture, "namespace {0}.{1}",
                Namespace, GetDefinitionName(Definition)));
            result.AppendLine("{");

            foreach (ConfSection Section in Definition.Sections) {
                foreach (ConfItem Item in Section.Items) {
                    result.AppendLine(ConfClassGenerator.GenerateItemClassSource(Item));
                    result.AppendLine();
                }
            }

            result.AppendLine("}");

            return result.ToString();
        }

        /// <summary>
        /// Builds a library in memory without debug information, referencing mscorlib, System and
        /// the assembly that holds ConfDefinition. Errors from source generation are thrown before
        /// compiling starts. The result is true only when results.Errors is empty, and that
        /// collection also holds warnings.
        /// </summary>
        public static bool CompileDefinition(ConfDefinition Definition, out CompilerResults results) {
            string Source = GenerateDefinitionSource(Definition);
            CodeDomProvider provider = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            // An in-memory build loads the assembly into the current process, where it is
            // reachable through results.CompiledAssembly.
            cp.GenerateInMemory = true;
            cp.IncludeDebugInformation = false;
            cp.ReferencedAssemblies.Add("mscorlib.dll");
            cp.ReferencedAssemblies.Add("System.dll");

            // The generated code uses Evrivik.Config5 types, so the assembly that defines
            // ConfDefinition is referenced by its file location.
            Assembly ConfigAssembly = System.Reflection.Assembly.GetAssembly(typeof(ConfDefinition));
            if (ConfigAssembly != null) {
                cp.ReferencedAssemblies.Add(ConfigAssembly.Location);
            }
            else {
                throw new InternalErrorException("ConfDefinition compile error: Missing LormeBex.dll");
            }

            // The full compiler output, including each error with its position in the generated
            // source, is handed back through results.
            results = provider.CompileAssemblyFromSource(cp, Source);

            return results.Errors.Count == 0;
        }
    }
}
