/*
 * Holds one template page: its size, the offset of a named page image, its back color, caption and
 * description, and the controls placed on it. Images are looked up by key in the parent list's
 * Images dictionary, and external files are registered there under a generated key. Save writes
 * the page as attributes and child elements of a given XML node. Load reads the same layout back
 * and builds controls through ConfigurationTemplateBaseControl.CreateFrom. CreateBackgroundImage
 * flattens the back color, the page image and the graphic controls other than link controls into
 * one bitmap.
 */
using System;
 using System.Xml;
 using System.Drawing;
 using System.Drawing.Imaging;
 using System.Collections.Generic;
 using System.Windows.Forms;
 using System.IO;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplate : IDisposable {
 		/// <summary>
 		/// Owning list, which may be null; then SetImage throws, SetExternalImage does not register
 		/// the bitmap, and CreateBackgroundImage draws no page image.
 		/// </summary>
 		private ConfigurationTemplateList parent;
 		
 		private int definitionType;
 		private int sectionAddress;
 		private int itemAddress;
 		private string name = string.Empty;
 		private string caption = string.Empty;
 		private string description = string.Empty;
 		private int x;
 		private int y;
 		private int width = 640;
 		private int height = 640;
 		/// <summary>
 		/// With a parent, this is the same instance held in the parent's Images dictionary, found
 		/// or added there by SetImage and SetExternalImage.
 		/// </summary>
 		private Image image;
 		private string imageName;
 		private bool isExternalImage;
 		private Color backColor = SystemColors.Window;
 		private List<ConfigurationTemplateBaseControl> controls = new List<ConfigurationTemplateBaseControl>();
 		
 		public ConfigurationTemplate(ConfigurationTemplateList Parent, string name) {
 			this.parent = Parent;
 			this.name = (name == null ? string.Empty : name);
 		}
 		
 		public ConfigurationTemplate(ConfigurationTemplateList Parent, int definitionType, int sectionAddress, int itemAddress) {
 			this.parent = Parent;
 			this.definitionType = definitionType;
 			this.sectionAddress = sectionAddress;
 			this.itemAddress = itemAddress;
 		}
 		
 		public int DefinitionType {
 			get { return this.definitionType; }
 		}
 		
 		public int SectionAddress {
 			get { return this.sectionAddress; }
 		}
 		
 		public int ItemAddress {
 			get { return this.itemAddress; }
 		}
 		
 		public string Name {
 			get { return this.name; }
 		}
 		
 		public ConfigurationTemplateList Parent {
 			get { return this.parent; }
 		}
 		
 		public string Caption {
 			get { return this.caption; }
 			set { this.caption = (value == null ? string.Empty : value); }
 		}
 		
 		public string Description {
 			get { return this.description; }
 			set { this.description = (value == null ? string.Empty : value); }
 		}
 		
 		public int X {
 			get { return this.x; }
 			set { this.x = value; }
 		}
 		
 		public int Y {
 			get { return this.y; }
 			set { this.y = value; }
 		}
 		
 		public int Width {
 			get { return this.width; }
 			set { this.width = value; }
 		}
 		
 		public int Height {
 			get { return this.height; }
 			set { this.height = value; }
 		}
 		
 		public Image Image {
 			get { return this.image; }
 		}
 		
 		public string ImageName {
 			get { return this.imageName; }
 		}
 		
 		public bool IsExternalImage {
 			get { return this.isExternalImage; }
 		}
 		
 		public Color BackColor {
 			get { return this.backColor; }
 			set { this.backColor = value; }
 		}
 		
 		public List<ConfigurationTemplateBaseControl> Controls {
 			get { return this.controls; }
 		}
 		
 		/// <summary>
 		/// Selects an image already registered in the parent's Images by key. A null name clears
 		/// it, and a name not found also leaves both image and imageName null, so ImageName only
 		/// ever holds a key that resolved.
 		/// </summary>
 		public void SetImage(string imageName) {
 			if (this.Parent == null) {
 				throw new InvalidOperationException("Parent is null");
 			}
 			if (imageName == null) {
 				this.image = null;
 				this.imageName = null;
 			} else {
 				this.Parent.Images.TryGetValue(imageName, out this.image);
 				this.imageName = (image == null ? null : imageName);
 			}
 			
 			this.isExternalImage = false;
 		}
 		
 		/// <summary>
 		/// Loads a bitmap from a file and makes it the page image. The key is the file name without
 		/// extension, e.g. "logo" for logo.png, passed through the parent's
 		/// GenerateUniqueImageName. Fields are assigned only after loading and registering succeed,
 		/// so a failure keeps the previous image.
 		/// </summary>
 		public void SetExternalImage(string filename) {
 			Image image = null;
 			try {
 				image = new Bitmap(filename);
 				string imageName = Path.GetFileNameWithoutExtension(filename);
 				if (this.Parent != null) {
 					imageName = this.Parent.GenerateUniqueImageName(imageName);
 					this.Parent.Images.Add(imageName, image);
 				}
 				this.imageName = imageName;
 				this.image = image;
 				this.isExternalImage = true;
 			} catch {
 				// A failure in the Bitmap constructor or in Images.Add disposes the new bitmap
 				// before rethrowing, so an image that was not stored is not left undisposed.
 				if (image != null) {
 					image.Dispose();
 					image = null;
 				}
 				throw;
 			}
 		}
 		
 		/// <summary>
 		/// Writes into an existing node: width, height, image, x, y and backcolor as attributes.
 		/// Caption and description become text elements only when non-empty. A controls element
 		/// follows, into which each control appends its own child.
 		/// </summary>
 		protected internal void Save(XmlNode rootnode) {
 			XmlDocument doc = rootnode.OwnerDocument;
 			XmlAttribute atr;
 			
 			atr = doc.CreateAttribute("width");
 			atr.Value = this.Width.ToString();
 			rootnode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("height");
 			atr.Value = this.Height.ToString();
 			rootnode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("image");
 			atr.Value = (this.ImageName == null ? string.Empty : this.ImageName);
 			rootnode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("x");
 			atr.Value = this.X.ToString();
 			rootnode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("y");
 			atr.Value = this.Y.ToString();
 			rootnode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("backcolor");
 			// Stored as the signed ARGB integer, e.g. opaque white becomes -1; Load turns it back
 			// with Color.FromArgb.
 			atr.Value = this.BackColor.ToArgb().ToString();
 			rootnode.Attributes.Append(atr);
 			
 			if (!string.IsNullOrEmpty(this.Caption)) {
 				XmlNode node = doc.CreateElement("caption");
 				node.AppendChild(doc.CreateTextNode(this.Caption));
 				rootnode.AppendChild(node);
 			}
 			
 			if (!string.IsNullOrEmpty(this.Description)) {
 				XmlNode node = doc.CreateElement("description");
 				node.AppendChild(doc.CreateTextNode(this.Description));
 				rootnode.AppendChild(node);
 			}
 			
 			XmlNode controlsNode = doc.CreateElement("controls");
 			foreach (ConfigurationTemplateBaseControl item in this.Controls) {
 				item.Save(controlsNode);
 			}
 			rootnode.AppendChild(controlsNode);
 		}
 		
 		/// <summary>
 		/// Reads a node written by Save. Width and height are required, and a missing or
 		/// non-numeric value returns false at once; a failed int.TryParse leaves that field at 0.
 		/// Other values fall back to defaults. SetImage is called unconditionally, so Load throws
 		/// when the template has no parent. Controls are appended to the existing list, which is
 		/// not cleared first.
 		/// </summary>
 		protected internal bool Load(XmlNode rootnode) {
 			XmlAttribute atr;
 			XmlNode node;
 			XmlNode controlsNode;
 			
 			atr = rootnode.Attributes["width"];
 			if ((atr == null) || (!int.TryParse(atr.Value, out this.width))) return false;
 			
 			atr = rootnode.Attributes["height"];
 			if ((atr == null) || (!int.TryParse(atr.Value, out this.height))) return false;
 			
 			atr = rootnode.Attributes["x"];
 			if ((atr == null) || (!int.TryParse(atr.Value, out this.x))) this.x = 0;
 			
 			atr = rootnode.Attributes["y"];
 			if ((atr == null) || (!int.TryParse(atr.Value, out this.y))) this.y = 0;
 			
 			atr = rootnode.Attributes["image"];
 			if (atr == null) {
 				this.SetImage(null);
 			} else {
 				this.SetImage(atr.Value);
 			}
 			
 			atr = rootnode.Attributes["backcolor"];
 			if (atr == null) {
 				this.BackColor = Color.Transparent;
 			} else {
 				int argb;
 				if (int.TryParse(atr.Value, out argb)) {
 					this.BackColor = Color.FromArgb(argb);
 				} else {
 					this.BackColor = Color.Transparent;
 				}
 			}
 			
 			node = rootnode["caption"];
 			if (node != null) {
 				this.Caption = node.InnerText;
 			} else {
 				this.Caption = string.Empty;
 			}
 			
 			node = rootnode["description"];
 			if (node != null) {
 				this.Description = node.InnerText;
 			} else {
 				this.Description = string.Empty;
 			}
 			
 			controlsNode = rootnode["controls"];
 			if (controlsNode != null) {
 				// Every child node goes to CreateFrom, including text and comment nodes; those and
 				// unknown element names come back as null and are skipped.
 				for (XmlNode childNode = controlsNode.FirstChild; childNode != null; childNode = childNode.NextSibling) {
 					ConfigurationTemplateBaseControl ctrl = ConfigurationTemplateBaseControl.CreateFrom(childNode, this);
 					if (ctrl != null) {
 						this.Controls.Add(ctrl);
 					}
 				}
 			}
 			
 			return true;
 		}
 		
 		/// <summary>
 		/// Returns a new 32-bit ARGB bitmap, owned by the caller. It is filled with the back color,
 		/// then gets the page image at X, Y in its own pixel size, then each graphic control that
 		/// is not a link control; other control types are not drawn.
 		/// </summary>
 		public Image CreateBackgroundImage() {
 			Image bgImage = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
 			using (Graphics graphics = Graphics.FromImage(bgImage)) {
 				using (Brush bgbrush = new SolidBrush(this.BackColor)) {
 					graphics.FillRectangle(bgbrush, new Rectangle(0, 0, this.Width, this.Height));
 				}
 				
 				Image image;
 				if (this.Parent != null && this.ImageName != null && this.Parent.Images.TryGetValue(this.ImageName, out image)) {
 					graphics.DrawImage(image, this.X, this.Y, image.Width, image.Height);
 				}
 				
 				// Walks the list backwards, so the control at index 0 is drawn last and ends up on
 				// top of anything it overlaps.
 				for (int i = (this.controls.Count - 1); i >= 0; i--) {
 					if (this.controls[i] is ConfigurationTemplateGraphicControl
 					    && !(this.controls[i] is ConfigurationTemplateLinkControl)) {
 						Rectangle rect = new Rectangle(this.controls[i].X, this.controls[i].Y, this.controls[i].Width, this.controls[i].Height);
 						if (this.controls[i].BackColor != Color.Transparent) {
 							using (Brush bgbrush = new SolidBrush(this.controls[i].BackColor)) {
 								graphics.FillRectangle(bgbrush, rect);
 							}
 						}
 						
 						graphics.SetClip(rect);
 						ConfigurationTemplateGraphicControl gc = (ConfigurationTemplateGraphicControl)this.controls[i];
 						if (gc.Image != null) {
 							graphics.DrawImage(gc.Image, gc.X, gc.Y, gc.Image.Width, gc.Image.Height);
 						}
 						
 						if (!string.IsNullOrEmpty(gc.Text)) {
 							TextFormatFlags flags;
 							// Center, and any value other than Left or Right, centers the text
 							// horizontally. The text is always vertically centered, wrapped at
 							// word breaks and drawn without padding.
 							switch (gc.TextAlign) {
 								case HorizontalAlignment.Left:
 									flags = TextFormatFlags.Default;
 									break;
 								case HorizontalAlignment.Right:
 									flags = TextFormatFlags.Right;
 									break;
 								default:
 									flags = TextFormatFlags.HorizontalCenter;
 									break;
 							}
 							TextRenderer.DrawText(graphics, gc.Text, gc.Font, rect, gc.ForeColor, Color.Transparent, TextFormatFlags.VerticalCenter
 							                      | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding | flags);
 						}
 						
 						graphics.ResetClip();
 					}
 				}
 			}
 			return bgImage;
 		}
 		
 		/// <summary>
 		/// Renames each control whose name matches another control's, ignoring case, and returns
 		/// true if any name changed. The walk is in list order. Of two controls both named "label",
 		/// the first becomes "label_2" when that is free, and the second then no longer clashes and
 		/// keeps "label".
 		/// </summary>
 		public bool ForceControlNameUniqueness() {
 			bool changed = false;
 			foreach (ConfigurationTemplateBaseControl control in this.Controls) {
 				if (!control.CheckUniqueName()) {
 					control.Name = control.GenerateUniqueName(control.Name);
 					changed = true;
 				}
 			}
 			return changed;
 		}
 		
 		public void Dispose() {
 		}
 	}
 }
