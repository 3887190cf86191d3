/*
 * DataGridView column whose cells are BitEditorCell; its Enum and ImageList live on the cell
 * template, which the grid clones, together with both values, for each new cell.
 */
using System;
using System.Windows.Forms;

namespace Evrivik.Controls {

    public class BitEditorColumn : DataGridViewColumn {

        public BitEditorColumn() : base(new BitEditorCell()) { }

        public override DataGridViewCell CellTemplate {
            get { return base.CellTemplate; }
            set {
                // Ensure that the cell used for the template is a BitEditorCell. 
                if (value != null && !value.GetType().IsAssignableFrom(typeof(BitEditorCell))) {
                    throw new InvalidCastException("Must be a BitEditorCell");
                }
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// Both properties read and write the template cell; if it is null or not a BitEditorCell,
        /// the cast yields null and a NullReferenceException follows.
        /// </summary>
        public Evrivik.Classes.Enum Enum {
            get {
                return (CellTemplate as BitEditorCell).Enum;
            }
            set {
                (CellTemplate as BitEditorCell).Enum = value;
            }
        }
        public ImageList ImageList {
            get {
                return (CellTemplate as BitEditorCell).ImageList;
            }
            set {
                (CellTemplate as BitEditorCell).ImageList = value;
            }
        }
    }

}
