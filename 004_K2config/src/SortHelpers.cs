/*
 * Sorts lists of device data points and configuration objects in place, and orders configuration
 * tree view nodes. The private comparison methods all place a null item before any non-null one,
 * and they serve both the list Sort overloads and the nested tree node comparer. The comparer
 * picks one comparison once, in its constructor, from the sort mode. It then orders sections by
 * address, puts untagged nodes after tagged ones, and keeps custom data and templates nodes after
 * sections. Configuration objects are compared with the chosen method, and any other pair of nodes
 * falls back to comparing node text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Evrivik.Config5;
using Evrivik.Devices;

namespace K2config
{
    static class SortHelpers
    {
        private static int SortByID(DeviceDataPoint dp1, DeviceDataPoint dp2)
        {
            // Two nulls are equal and a single null sorts first, so sorting [B, null, A] gives
            // [null, A, B].
            if (dp1 == null && dp2 == null) { return 0; }
            if (dp1 == null) { return -1; }
            if (dp2 == null) { return 1; }

            return (dp1.Id.CompareTo(dp2.Id));
        }

        private static int SortByCaption(DeviceDataPoint dp1, DeviceDataPoint dp2)
        {
            if (dp1 == null && dp2 == null) { return 0; }
            if (dp1 == null) { return -1; }
            if (dp2 == null) { return 1; }

            return (string.Compare(dp1.Caption, dp2.Caption, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Only ByCaption and ByID reorder the list. Any other mode, ByIndex included, leaves the
        /// order untouched, and a null list is ignored.
        /// </summary>
        public static void Sort(List<DeviceDataPoint> DataPoints, ConfObjectSortMode SortMode)
        {
            if (DataPoints == null) { return; }

            switch (SortMode)
            {
                case ConfObjectSortMode.ByCaption : 
                    DataPoints.Sort(new Comparison<DeviceDataPoint>(SortByCaption));
                    break;
                case ConfObjectSortMode.ByID :
                    DataPoints.Sort(new Comparison<DeviceDataPoint>(SortByID));
                    break;
            }
        }

        private static int SortByIndex(ConfObject obj1, ConfObject obj2)
        {
            if (obj1 == null && obj2 == null) { return 0; }
            if (obj1 == null) {   return -1; }
            if (obj2 == null) { return 1; }
            
            return (obj1.Index.CompareTo(obj2.Index));
        }

        private static int SortByID(ConfObject obj1, ConfObject obj2)
        {
            if (obj1 == null && obj2 == null) { return 0; }
            if (obj1 == null) { return -1; }
            if (obj2 == null) { return 1; }

            // Ids are compared only when both objects have one. Otherwise, or when the ids are
            // equal, Index decides, so two objects with id 5 and indexes 2 and 1 end up with the
            // index-1 object first.
            if (obj1.HasId && obj2.HasId)
            {
                int res = obj1.Id.CompareTo(obj2.Id);
                if (res == 0) { return (obj1.Index.CompareTo(obj2.Index)); }
                else { return res; }
            }
            else
            {
                return (obj1.Index.CompareTo(obj2.Index));
            }
        }

        private static int SortByCaption(ConfObject obj1, ConfObject obj2)
        {
            if (obj1 == null && obj2 == null) { return 0; }
            if (obj1 == null) {  return -1; }
            if (obj2 == null) {  return 1; }

            // Captions are compared case-insensitively under the current culture, and only when
            // both objects have one. Equal or missing captions fall back to Index, which keeps the
            // order stable.
            if (obj1.HasCaption && obj2.HasCaption)
            {
                int res = string.Compare(obj1.Caption, obj2.Caption, StringComparison.CurrentCultureIgnoreCase);
                if (res == 0) { return (obj1.Index.CompareTo(obj2.Index)); }
                else { return res; }
            }
            else
            {
                return (obj1.Index.CompareTo(obj2.Index));
            }

        }
        
        public static void Sort(List<ConfObject> Objects, ConfObjectSortMode SortMode)
        {
            if (Objects == null) { return; }

            switch (SortMode)
            {
                case ConfObjectSortMode.ByCaption :
                    Objects.Sort(new Comparison<ConfObject>(SortByCaption));
                    break;
                case ConfObjectSortMode.ByID :
                    Objects.Sort(new Comparison<ConfObject>(SortByID));
                    break;
            }
        }


        /// <summary>Special comparer used for sorting configuration tree view nodes.</summary>
        public class ConfigurationTreeViewNodeSorter : System.Collections.IComparer
        {
            /// <summary>
            /// These caller-supplied predicates recognise the custom data node and the templates
            /// node, which have to be placed relative to section nodes. The constructor rejects
            /// null for both.
            /// </summary>
            readonly System.Predicate<TreeNode> IsCustomDataNode;
            readonly System.Predicate<TreeNode> IsTemplatesNode;
            readonly ConfObjectSortMode SortMode;
            /// <summary>
            /// The comparison is fixed once from the sort mode, so Compare does not switch on the
            /// mode for every pair of nodes.
            /// </summary>
            readonly Comparison<ConfObject> ConfObjectComparison;

            public ConfigurationTreeViewNodeSorter(System.Predicate<TreeNode> IsCustomDataNodePredicate, System.Predicate<TreeNode> IsTemplatesNodePredicate, ConfObjectSortMode sortMode)
            {
                if (IsCustomDataNodePredicate == null) { throw new ArgumentNullException("IsCustomDataNodePredicate"); }
                if (IsTemplatesNodePredicate == null) { throw new ArgumentNullException("IsTemplatesNodePredicate"); }

                this.IsCustomDataNode = IsCustomDataNodePredicate;
                this.IsTemplatesNode = IsTemplatesNodePredicate;

                this.SortMode = sortMode;

                switch (sortMode)
                {
                    case ConfObjectSortMode.ByIndex:
                        ConfObjectComparison = SortHelpers.SortByIndex;
                        break;
                    case ConfObjectSortMode.ByCaption:
                        ConfObjectComparison = SortHelpers.SortByCaption;
                        break;
                    case ConfObjectSortMode.ByID:
                        ConfObjectComparison = SortHelpers.SortByID;
                        break;
                    default:
                        // Unlike the list Sort overloads, which silently skip an unknown mode,
                        // this constructor throws for any mode outside the three handled ones.
                        throw new ArgumentException("sortMode", "ConfigurationTreeViewNodeSorter supports only standard sort mode specified by this application's design.");
                }
            }

            public int Compare(object x, object y)
            {
                // Both arguments are expected to be TreeNode instances.
                TreeNode tx = x as TreeNode; 
                TreeNode ty = y as TreeNode;

                // compare sections
                if ((tx.Tag is ConfSection) && (ty.Tag is ConfSection))
                {
                    // Math.Sign turns the address difference into -1, 0 or 1, so a section at
                    // address 16 compared with one at 32 gives -1.
                    return Math.Sign(((ConfSection)tx.Tag).Address - ((ConfSection)ty.Tag).Address);
                }

                // compare null
                if ((tx.Tag == null) && (ty.Tag != null)) { return 1; }
                if ((tx.Tag != null) && (ty.Tag == null)) { return -1; }

                // compare rest of general data nodes
                if (this.IsCustomDataNode(tx) || this.IsTemplatesNode(tx))
                {
                    // A custom data or templates node sorts after a section node.
                    if (ty.Tag is ConfSection) { return 1; }
                }
                if (tx.Tag is ConfSection)
                {
                    // This is the mirror case, so a section placed first also stays ahead of these
                    // nodes.
                    if (this.IsCustomDataNode(ty) || this.IsTemplatesNode(ty)) { return -1; }
                }

                // compare conf objects
                if ((tx.Tag is ConfObject) && (ty.Tag is ConfObject))
                {
                    // Both tags are configuration objects, so the comparison chosen in the
                    // constructor decides their order.
                    return this.ConfObjectComparison((ConfObject)tx.Tag, (ConfObject)ty.Tag);
                }

                // default comparing of text
                return tx.Text.CompareTo(ty.Text);
            }

        }
    }
}
