/*
 * Saves a queue of GameObject positions as XML under Assets/Resources/Xml/Waypoints/<sceneId>.xml
 * and reads them back through Resources as a queue of Vector3. Each position is stored as one
 * "Pos" element containing "x,y,z". Queue order is kept in both directions. Write errors are
 * logged, and the writer is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;

public class WaypointManager : MonoBehaviour
{
	public static void SaveWaypoints(Queue<GameObject> _waypoints, string _sceneId)
	{
		if (_waypoints == null)
		{
			return;
		}
		
		XmlTextWriter writer = null;
		try
		{
			writer = new XmlTextWriter("Assets/Resources/Xml/Waypoints/" + _sceneId + ".xml", Encoding.UTF8);
			writer.WriteStartElement("Waypoints");
			writer.WriteString("\n");
			foreach (var pos in _waypoints)
			{
				writer.WriteStartElement("Pos");
				// Invariant culture keeps "." as the decimal separator; "#.00" writes 1.5 as
				// "1.50" and 0.25 as ".25".
				writer.WriteString( pos.transform.position.x.ToString("#.00", CultureInfo.InvariantCulture) + "," 
								  + pos.transform.position.y.ToString("#.00", CultureInfo.InvariantCulture) + "," 
								  + pos.transform.position.z.ToString("#.00", CultureInfo.InvariantCulture));
				writer.WriteEndElement();
				writer.WriteString("\n");
			}
			writer.WriteEndElement();
			writer.WriteString("\n");
			
			Debug.Log("Saved " + _waypoints.Count + " waypoints");
		}
		catch (Exception ex)
		{
			Debug.LogError("Save level waypoints failed: " + ex.Message);
		}
		finally
		{
			if (writer != null)
			{
				writer.Close();
			}
		}
	}
	
	public static Queue<Vector3> LoadWaypoints(string _sceneId)
	{
		if (string.IsNullOrEmpty(_sceneId))
			return null;
		
		XmlTextReader reader;
		
		try
		{
			// A missing resource leaves res null, and the resulting exception is caught, so the
			// method returns null.
			TextAsset res = Resources.Load("Xml/Waypoints/" + _sceneId) as TextAsset;
			byte[] byteArray = Encoding.UTF8.GetBytes( res.text );
			MemoryStream stream = new MemoryStream( byteArray );
			reader = new XmlTextReader(stream);
			reader.XmlResolver = null;
		}
		catch (Exception ex)
		{
			Debug.LogError("Load level waypoints failed: " + ex.Message);
			return null;
		}
		
		Vector3 curPos;
		string data = string.Empty;
		Queue<Vector3> _waypoints = new Queue<Vector3>();
		
		reader.ReadToFollowing("Waypoints");
		while(reader.Read() )
		{
			if (reader.Name == "Pos")
			{
				// ReadElementContentAsString moves the reader past the element, and each value is
				// split into exactly three comma-separated floats.
				data  = reader.ReadElementContentAsString();
				string[] posData = data.Split(new char[]{','});
				curPos.x = XmlConvert.ToSingle(posData[0]);
				curPos.y = XmlConvert.ToSingle(posData[1]);
				curPos.z = XmlConvert.ToSingle(posData[2]);
				_waypoints.Enqueue(curPos);
			}
		}
		
		if (reader != null) 
			reader.Close();
		
		return _waypoints;
	}
}
