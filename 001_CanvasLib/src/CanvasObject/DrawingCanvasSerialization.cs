/*
 * Turns serialized worksheet data back into live shapes on the canvas. Strings go through
 * WorksheetSerializer. Hex strings are turned into bytes for SilverlightSerializer. Each shape
 * entry is instantiated by reflection from its InternalType name. LoadObjectsFromSerialized
 * creates every shape before it draws any connection, renaming clashing UIDs and redirecting the
 * saved connections to the new ones.
 */
using CanvasLib.DrawingCanvasPlugins;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SolmeNex.Serialization;
using System.Windows;
using SolmeNex.Interfaces;
using SolmeNex.Core;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas
	{
		#region Serialization.Deserialization

		protected WorksheetObject _setJsonData(string res)
		{
			WorksheetObject  des = null;
			try
			{
				des = WorksheetSerializer.Deserialize(res);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			
			return des;
		}

		private SerializationDrawAreaInfo _deserialize(string res)
		{
			SerializationDrawAreaInfo ret;
			try
			{
				// Every two characters form one hexadecimal byte, so "0AFF" gives 0x0A and 0xFF. A
				// string of odd length makes Substring throw.
				byte[] result_bin = Enumerable.Range(0, res.Length).Where(x =>x%2==0).Select(x => Convert.ToByte (res.Substring(x, 2), 16)).ToArray();
				ret = _deserialize(result_bin);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return ret;
		}

		private SerializationDrawAreaInfo _deserialize(byte[] result_bin)
		{
			SerializationDrawAreaInfo res;
			try
			{
				res = SilverlightSerializer.Deserialize<SerializationDrawAreaInfo>(result_bin);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return res;
		}
		
		protected Shape _createShapeFromSerializeInfo(CustomSerializationInfo info)
		{
			try
			{
				// Type names are rewritten before they are resolved.
				// "WPFMappingCenter.CanvasLib.ShapeFormater" becomes
				// "EJM.CanvasLib.ShapeFormater", then "EJM.CanvasLib.ShapeExpression", and then
				// "CanvasLib.ShapeExpression".
				string type = info.GetString("InternalType");
				type = type.Replace("WPFMappingCenter", "EJM");
				type = type.Replace("ShapeFormater", "ShapeExpression");
				type = type.Replace("ShapeWorkflowRouterCase", "ShapeRouterChoice");

				if (type.IndexOf("EJM.CanvasLib") != -1)
				{
					type = type.Replace("EJM.CanvasLib", "CanvasLib");
					type = type.Replace("EJM", "CanvasLib");
				}
				
				// The rewritten name is stored back into info, so the shape constructor receives
				// the corrected InternalType.
				info["InternalType"] = type;

				Type t = info.GetAsType("InternalType");
				if (t == null)
					throw new Exception("Unknown InternalType");
				// The type needs a public constructor taking (Canvas, CustomSerializationInfo).
				// Without one, GetConstructor returns null and Invoke throws.
				return t.GetConstructor(new Type[] { typeof(Canvas), typeof(CustomSerializationInfo) }).Invoke(new object[] { this, info }) as Shape;

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Метод загрузает из сериализованной модели объекты на ранвас
		/// </summary>
		/// <param name="des"></param>
		/// <param name="asReadOnly"></param>
		/// <returns></returns>
		protected List<Shape> LoadObjectsFromSerialized(WorksheetObject des, bool asReadOnly=false)
		{

			SerializationObjectsList shapes = des.shapes;
			SerializationObjectsList connections = des.connections;		

			try
			{
				
				// Connections are read first so that UID renames made while loading shapes can be
				// applied to them.
				List<Objects.serialized_connection>  ret_connList = new List<Objects.serialized_connection>();
				foreach (CustomSerializationInfo conn_info in connections)
				{
					ret_connList.Add(new Objects.serialized_connection(conn_info));
				}

				Dictionary<string, string> uid_matches = new Dictionary<string, string>();

				List<Shape> ret_list = new List<Shape>();
				foreach (CustomSerializationInfo s_info in shapes)
				{
					// Null entries and entries of type "CanvasLib.ShapeDBLookup" are skipped.
					// Connections that point at them still remain in the list.
					if(s_info == null || (s_info.ContainsKey("InternalType") && object.Equals(s_info["InternalType"], "CanvasLib.ShapeDBLookup")))
						continue; 
					Shape shape = _createShapeFromSerializeInfo(s_info);
					// asReadOnly can only make a shape read-only, never clear the flag.
					if (!shape.IsReadOnly && asReadOnly) shape.IsReadOnly = asReadOnly;
                    if (myws != null && (myws.xtype == WorkSheetType.GridLib || myws.xtype== WorkSheetType.DCGrid_Horiz || myws.xtype == WorkSheetType.TRANSLATOR))
                    {
						shape.hideOrder = true;
					}

					tryRestoreSource(shape);

					// On a UID clash, an empty string is assigned and the resulting UID is read
					// back from the property. Saved connections that use the old UID are
					// redirected, and uid_matches maps old UIDs to current ones for the container
					// lookup below.
					if(!IsUID_Unique(shape.UID))
					{
						string prev_uid = shape.UID;
						shape.UID = "";
						uid_matches.Add(prev_uid, shape.UID);

						for (int i = 0; i < ret_connList.Count; i++)
						{
							if (ret_connList[i].fromUID == prev_uid)
								ret_connList[i].fromUID = shape.UID;
							if (ret_connList[i].toUID == prev_uid)
								ret_connList[i].toUID = shape.UID;
						}
					}
					else
					{
						uid_matches.Add(shape.UID, shape.UID);
					}

					// A container is found only among shapes loaded earlier in this batch, so it
					// must come before its children in the list. An unknown parent UID clears
					// parentContainer.
					if(s_info.ContainsKey("parentContainer"))
                    {
						string prevuid = s_info.GetString("parentContainer");
						if (uid_matches.ContainsKey(prevuid))
						{
							string cnt_uid = uid_matches[prevuid];
							foreach (Shape s in ret_list)
								if (s.UID == cnt_uid)
                                {
									shape.AttachToContainer(s as ShapeContainer);
									break;
								}
						}
						else
						{
							shape.parentContainer = null;
						}
					}

					ret_list.Add(shape);
					this.shapes.Add(shape);
					int idx = this.shapes.IndexOf(shape);
					if (idx != -1)
						ShapesOnListChanged(this.shapes, new ListChangedEventArgs(ListChangedType.ItemChanged, idx));
					if (shape is ShapeGridLookup)
					{
						(shape as ShapeGridLookup).OnRowClick += ShapeGridLookup_OnRowClick;
					}
					if (shape is ShapeGrid)
					{

						if (myws != null && myws.xtype == WorkSheetType.Extension)
                        {
							this.getPlugin<TranslatorJoinPlugin>().processShape(shape);
						}
						(shape as ShapeGrid).OnRowClick += ShapeGrid_OnRowClick;
                    }
				
				}


				// Connections are drawn only after every shape exists, then condition connections
				// are aligned, and finally grid connections are refreshed from their expressions.
				int counter1 = 0;
                foreach (Objects.serialized_connection conn_info in ret_connList)
				{
					connectByUID(conn_info.fromUID, conn_info.toUID, conn_info.fromIDX, conn_info.toIDX, asReadOnly, true);
					counter1++;
				}

                foreach (Shape shape in ret_list)
					if (shape.IsConditionAllowed && shape.ConditionObject != null)
						if (!string.IsNullOrEmpty(shape.ConditionExpression))
						{
							List<string> list = shape.parseExpression(shape.ConditionExpression);

							List<DatagramValidator.ExpressionRefInfo> setupTable;
							if (validator.ValidateConnectionsByExpression(this.shapes, list, out setupTable))
							  AlignConnections(shape.ConditionObject, setupTable, 0, asReadOnly);
						}
                foreach (Shape shape in ret_list)
				{
					if (shape is ShapeGrid)
						(shape as ShapeGrid).content.RefreshConnectionsByExpression();
				}

				return ret_list;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion Serialization.Deserialization


	}
}
