/*
 * Adds two commands to the host CAD application. SCRIPT sends each line of a chosen script file,
 * in order, to the active document for execution. READDWG reads a .dwg file with the WW.Cad
 * library and copies its content into the current database in a fixed order: linetypes, then
 * layers that name those linetypes, dimension styles, block definitions, model entities, and the
 * second ordered layout's entities and viewports. Last, it sets the view windows. Entities are
 * converted through MyReader.ReadEntity, and null results are left out.
 */
using System;
using System.Windows.Forms;
using WW;
using WW.Cad;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Tables;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using GalmeZo.Runtime;
using GalmeZo.DatabaseServices;
using GalmeZo.EditorInput;
using GalmeZo.ApplicationServices;
using GalmeZo.Geometry;

namespace GalmeZoTools {
	/// <summary>
	/// Provides the custom commands of this plug-in.
	/// </summary>
	public class MyCommands {
		/// <summary>
		/// Copies X, Y and Z unchanged into the host's point type.
		/// </summary>
		private static Point3d ConvPt(WW.Math.Point3D ptIn) {
			return new Point3d(ptIn.X, ptIn.Y, ptIn.Z);
		}
		/// <summary>
		/// Places a 2D point on the Z = 0 plane.
		/// </summary>
		private static Point3d ConvPt(WW.Math.Point2D ptIn) {
			return new Point3d(ptIn.X, ptIn.Y, 0);
		}

		/// <summary>
		/// Executes the Script command that reads commands and executes them from a *.SCR file.
		/// </summary>
		[GalmeZo.Runtime.CommandMode("modal"), GalmeZo.Runtime.CommandMethod("SCRIPT")]
		public void Script() {
			System.Windows.Forms.OpenFileDialog FileDialog = new System.Windows.Forms.OpenFileDialog();
			FileDialog.Title = "Open script";
			FileDialog.Filter = "Script files|*.scr";
			FileDialog.InitialDirectory = "";
			FileDialog.RestoreDirectory = false;
			try {
				if (FileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					string sFileName = FileDialog.FileName;
					// Load the Script file
					System.String[] lines = System.IO.File.ReadAllLines(sFileName);
					GalmeZo.ApplicationServices.Document CurDoc = GalmeZo.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
					for (int i = 0; i < lines.Length; ++i) {
						// Only leading whitespace is removed. Blank lines are still sent, as empty
						// strings.
						System.String sCommand = lines[i].TrimStart();
						CurDoc.SendStringToExecute(sCommand);
					}
				}
			} catch (System.Exception e) {
				// Any failure from the dialog, the file read or a send ends the command with its
				// message shown. If the read fails, nothing is sent.
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Reads an existing .DWG drawing and writes entities into the current database.
		/// </summary>
		[GalmeZo.Runtime.CommandMethod("READDWG")]
		public void ReadDwg() {
			GalmeZo.ApplicationServices.Document CurDoc = GalmeZo.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			String sFileName = CurDoc.Editor.GetString("\nSpecify .dwg file: ");

			// An empty answer or a path that does not exist ends the command silently, before
			// anything is read.
			if (sFileName == "" || !System.IO.File.Exists(sFileName)) return;

			DxfModel model;
			try {
				// Read the file and create the DxfModel
				model = WW.Cad.IO.DwgReader.Read(sFileName);
			} catch (System.Exception e) {
				MessageBox.Show("Error occurred: " + e.Message);
				// A failed read stops the command before the database is changed.
				return;
			}

			// Add the Linetypes to the Database
			foreach (var lteDWG in model.LineTypes) {
				var lteWW = new Linetype();
				lteWW.name = lteDWG.Name;
				if (lteDWG.Description != null) {
					lteWW.description = lteDWG.Description;
				}
				lteWW.patternLen = lteDWG.TotalLength;
				int len = lteDWG.Elements.Count;
				// The array is sized from the element count, so index i below stays within bounds
				// and keeps the element order.
				lteWW.dashDotSpace = new double[len];

				int i = 0;
				foreach (var element in lteDWG.Elements) {
					lteWW.dashDotSpace[i] = element.Length;
					i++;
				}
				CurDoc.Database.AddLinetype(lteWW);
			}
			// Runs once after all linetypes are added and before the layers, which refer to
			// linetypes by name.
			CurDoc.Database.UpdateLinetypes();
			// Add the layers to the destination database
			foreach (var layerDWG in model.Layers) {
				Layer layerWW = new Layer(layerDWG.Name, layerDWG.Color.ColorIndex, layerDWG.LineWeight, layerDWG.LineType.Name, true);
				CurDoc.Database.AddLayer(layerWW);
			}

			// Add the dimension styles to the destination database
			foreach (var dsDWG in model.DimensionStyles) {
				var ds = new DimStyle();
				ds.styleName = dsDWG.Name;
				ds.arrowType = 0;
				ds.DIMADEC = dsDWG.AngularDimensionDecimalPlaces;
				ds.DIMASZ = dsDWG.ArrowSize;
				// Both arrow block names default to empty and are replaced only when the source
				// style has that block.
				ds.DIMBLK1 = "";
				ds.DIMBLK2 = "";
				if (dsDWG.ArrowBlock != null) ds.DIMBLK1 = dsDWG.ArrowBlock.Name;
				if (dsDWG.SecondArrowBlock != null) ds.DIMBLK2 = dsDWG.SecondArrowBlock.Name;
				ds.DIMCLRD = dsDWG.DimensionLineColor.ColorIndex;
				ds.DIMCLRE = dsDWG.ExtensionLineColor.ColorIndex;
				ds.DIMCLRT = dsDWG.TextColor.ColorIndex;

				ds.DIMDEC = dsDWG.DecimalPlaces;
				ds.DIMDLE = dsDWG.DimensionLineExtension;
				ds.DIMEXE = dsDWG.ExtensionLineExtension;
				ds.DIMEXO = dsDWG.ExtensionLineOffset;
				ds.DIMGAP = dsDWG.DimensionLineGap;
				// Maps to the DXF DIMLUNIT codes. Any format other than Architectural or
				// Engineering falls back to 2, the same as Decimal.
				switch (dsDWG.LinearUnitFormat) {
					case LinearUnitFormat.Architectural:
						ds.DIMLUNIT = 4;
						break;
					case LinearUnitFormat.Decimal:
						ds.DIMLUNIT = 2;
						break;
					case LinearUnitFormat.Engineering:
						ds.DIMLUNIT = 3;
						break;
					default:
						ds.DIMLUNIT = 2;
						break;
				}
				// Only Above gives 1; every other vertical alignment gives 0.
				ds.DIMTAD = (dsDWG.TextVerticalAlignment == DimensionTextVerticalAlignment.Above) ? 1 : 0;
				ds.DIMTXT = dsDWG.TextHeight;
				CurDoc.Database.AddDimStyle(ds);
			}

			// Add the Drawing Block Definitions to the drawing
			GalmeZo.ApplicationServices.ProgressBar.Show("Reading .dwg drawing ...");
			int i1 = 0;
			foreach (DxfBlock blockDWG in model.Blocks) {
				// Blocks and entities share one counter, so the bar runs across both loops. With 3
				// blocks and 7 entities, the sixth item gives i1 = 5, and 5 / 10 * 100 = 50.
				GalmeZo.ApplicationServices.ProgressBar.SetPos((int)(i1 / (double)(model.Blocks.Count + model.Entities.Count) * 100));
				i1++;
				Block block = new GalmeZo.DatabaseServices.Block(blockDWG.Name, new Point3d(blockDWG.BasePoint.X, blockDWG.BasePoint.Y, blockDWG.BasePoint.Z));
				// Starts an empty list, so a block whose entities all convert to null is still
				// appended.
				block.Objects = new System.Collections.Generic.List<Entity>();
				foreach (var entityDWG in blockDWG.Entities) {
					var entity = MyReader.ReadEntity(entityDWG);
					if (entity != null) block.Objects.Add(entity);
				}
				CurDoc.Database.AppendBlock(block);
			}

			// Add the Drawing Entities to the drawing
			foreach(DxfEntity entityDWG in model.Entities) {
				GalmeZo.ApplicationServices.ProgressBar.SetPos((int)(i1 / (double)(model.Blocks.Count + model.Entities.Count) * 100));
				i1++;
				Entity entity = MyReader.ReadEntity(entityDWG);
				if (entity != null) CurDoc.Database.AppendEntity(entity);
			}
			// Runs only when the model has more than one layout. Entities of the layout at ordered
			// index 1 go to target layout 0.
			if (model.Layouts.Count > 1) {
				foreach (DxfEntity entityDWG in model.OrderedLayouts[1].Entities) {
					Entity entity = MyReader.ReadEntity(entityDWG);
					if (entity != null) CurDoc.Database.AppendEntityToLayout(entity, 0);
				}
				int viewNo = 0;
				foreach (var viewportDWG in model.OrderedLayouts[1].Viewports) {
					// Only viewports with Status of 2 or more are copied. viewNo counts only
					// these, so each window index follows the order the viewports were appended.
					if (viewportDWG.Status >= 2) {
						Entity entity = MyReader.ReadEntity(viewportDWG);
						CurDoc.Database.AppendEntityToLayout(entity, 0);
						CurDoc.Editor.SetViewportWindow(viewportDWG.ViewCenter.X, viewportDWG.ViewCenter.Y, viewportDWG.ViewHeight, 1, viewNo);
						viewNo++;
					}
				}
			}
			if (model.VPorts.Count > 0) {
				// Sets the window from the first VPort's center and height.
				var vp = model.VPorts[0];
				CurDoc.Editor.SetViewportWindow(vp.Center.X, vp.Center.Y, vp.Height, 0, 0);
			}
			GalmeZo.ApplicationServices.ProgressBar.Hide();
		}
	}
}
