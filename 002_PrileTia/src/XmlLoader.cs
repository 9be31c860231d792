/*
 * Flattens XML into a REPO. Each element at depth 1 or less that has attributes selects or creates
 * a DATASET keyed by the integer value of its first attribute, and its attributes are stored under
 * "root". Deeper elements with attributes are added as DATATABLEs under their element name in the
 * most recent dataset. Elements without attributes are ignored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


public static class XmlLoader
{
	public static REPO Load (object data)
	{
		REPO repo = new REPO ();
		if (data == null) {
			return repo;
		}

		XmlReader reader = XmlReader.Create (new StringReader ((string)data));
		if (reader == null) {
			return repo;
		}
		// The following Read moves past the root element, so its own attributes are never read and
		// its children sit at depth 1.
		reader.MoveToContent ();

		int depth = 0;
		int indexOfAttribute = 0;
		int id = 0;
		string key = string.Empty;
		string name = string.Empty;
		string val = string.Empty;
		DATATABLE dt = new DATATABLE ();

		while (reader.Read ()) {
			if(reader.NodeType != XmlNodeType.Element)
				continue;

			depth = reader.Depth;
			name = reader.Name;
			if (reader.HasAttributes) {
				dt = new DATATABLE ();

				if (depth <= 1) {
					// The first attribute is taken as the id whatever its name. For <Hero id="5"
					// n="a">, repo[5]["root"] gets {id:5, n:a}.
					reader.MoveToNextAttribute ();
					key = reader.Name;
					val = reader.Value;
					// An empty value keeps the previous id.
					if (!string.IsNullOrEmpty (val)) {
						id = Convert.ToInt32 (val);
					}
					if (!repo.ContainsKey (id)) {
						repo.Add (id, new DATASET ());
					}
					name = "root";

					dt.Add (key, val);
				}

				// A child such as <Skill lv="2"/> under that Hero is added to repo[5]["Skill"].
				if (!repo [id].ContainsKey (name)) {
					repo [id].Add (name, new List<DATATABLE> ());
				}

				indexOfAttribute = 1;
				while (reader.MoveToNextAttribute ()) {
					key = reader.Name;
					val = reader.Value;

					dt.Add (key, val);
					indexOfAttribute++;
				}
					
				(repo [id] [name] as List<DATATABLE>).Add (dt);

				reader.MoveToElement ();
			}
		}
		reader.Close ();

		return repo;
	}
}
