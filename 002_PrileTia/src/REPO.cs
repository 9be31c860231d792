/*
 * REPO maps integer ids to DATASETs. A DATASET is a string-keyed bag of objects, such as strings,
 * JArrays from JSON, or List<DATATABLE> from XmlLoader. DATATABLE is a string-to-string row. The
 * root accessors gather a dataset's string values into one table, and the keyed accessors either
 * convert a stored JArray or return a stored table object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class REPO: Dictionary<int, DATASET>
{
}

/// <summary>
/// The debugger shows the entries through DatasetDebugView as key/value rows.
/// </summary>
[DebuggerTypeProxy (typeof(DatasetDebugView))]
public class DATASET: Dictionary<string, System.Object>
{
	/// <summary>
	/// Types are compared exactly with ==, so a subclass of these types would not match.
	/// </summary>
	private System.Type jArrayType = typeof(JArray);
	private System.Type dataTableType = typeof(DATATABLE);
	private System.Type dataTableListType = typeof(List<DATATABLE>);
	private System.Type stringType = typeof(string);

	public int Key {
		get {
			// Returns -1 when there is no "id" entry.
			return ContainsKey ("id") ? System.Convert.ToInt32 (this ["id"]) : -1;
		}
	}

	public List<DATATABLE> RootTableList {
		// Always a one-element list holding the root table, or null if building it fails.
		get { return GetTableList (string.Empty); }
	}

	public DATATABLE RootTable {
		get { return GetTable (string.Empty); }
	}

	public List<DATATABLE> GetTableList (string key = "")
	{
		// Only values that are exactly strings are copied. For {"id":"3","n":4,"s":[...]}, the
		// table is {id:"3"}, because JSON numbers and arrays are skipped.
		if (string.IsNullOrEmpty (key)) {
			try {
				List<DATATABLE> lst = new List<DATATABLE> ();
				DATATABLE dataTable = new DATATABLE ();

				foreach (KeyValuePair<string, object> entry in this) {
					if (entry.Value != null && entry.Value.GetType () == stringType) {
						dataTable.Add (entry.Key, (string)entry.Value);
					}
				}
				lst.Add (dataTable);
				return lst;
			} catch (System.Exception ex) {
				Debug.LogError (ex.Message);
				return null;
			}
		} else {
			if (ContainsKey (key)) {
				System.Type type = this [key].GetType ();
				if (type == jArrayType) {
					JArray json = (JArray)this [key];
					// Deserializes on every call into new objects, so editing the result does not
					// change the dataset.
					return json.ToObject<List<DATATABLE>> ();
				} else if (type == dataTableListType) {
					// Returns the stored list itself, not a copy.
					return (List<DATATABLE>)this [key];
				}
			}
		}
		// Null when the key is missing or its value has another type.
		return null;
	}

	public DATATABLE GetTable (string key = "")
	{
		if (string.IsNullOrEmpty (key)) {
			try {
				DATATABLE dataTable = new DATATABLE ();

				foreach (KeyValuePair<string, object> entry in this) {
					if (entry.Value != null && entry.Value.GetType () == stringType) {
						dataTable.Add (entry.Key, (string)entry.Value);
					}
				}
				return dataTable;
			} catch (System.Exception ex) {
				Debug.LogError (ex.Message);
				return null;
			}
		} else {
			if (ContainsKey (key)) {
				System.Type type = this [key].GetType ();
				if (type == jArrayType) {
					JArray json = (JArray)this [key];
					List<DATATABLE> objs = json.ToObject<List<DATATABLE>> ();
					if (objs != null && objs.Count >= 1) {
						return objs [0]; // get the first datatable value of the listDataTable by token
					}
				} else if (type == dataTableType) {
					return (DATATABLE)this [key];
				}
			}
		}
		return null;
	}

	private class DatasetDebugView
	{
		public DatasetDebugView (DATASET dataset)
		{
			_dataset = dataset;
		}

		private DATASET _dataset;

		[DebuggerBrowsable (DebuggerBrowsableState.RootHidden)]
		public DatasetDebugViewKeyValuePair[] Keys {
			get {
				// Sized to Count and filled in enumeration order.
				DatasetDebugViewKeyValuePair[] items = new DatasetDebugViewKeyValuePair[_dataset.Count];
				int index = 0;
				foreach (KeyValuePair<string, object> dict in _dataset) {
					items [index] = new DatasetDebugViewKeyValuePair {
						key = dict.Key,
						value = dict.Value
					};
					index++;
				}

				return items;
			}
		}

		/// <summary>
		/// Each row shows under its key name with its value, and RootHidden on Keys lists the rows
		/// directly.
		/// </summary>
		[DebuggerDisplay("{value}", Name = "{key}")]
		public class DatasetDebugViewKeyValuePair
		{
			[DebuggerBrowsable (DebuggerBrowsableState.Never)]
			public string key { get; set; }

			[DebuggerBrowsable (DebuggerBrowsableState.Never)]
			public object value { get; set; }
		}
	}
}

public class DATATABLE: Dictionary<string, string>
{
	public string Key {
		get {
			// Empty when the row has no "id".
			return ContainsKey ("id") ? this ["id"] : string.Empty;
		}
	}

	public string GetValue (string key)
	{
		if (ContainsKey (key)) {
			return this [key];
		}
		return string.Empty;
	}


	/// <summary>
	/// Convert this instance as dataset instance.
	/// </summary>
	/// <returns>The dataset converted.</returns>
	public DATASET ConvertToDataset ()
	{
		// Values stay strings, so calling GetTable() on the result rebuilds the same table.
		DATASET result = new DATASET ();
		foreach (KeyValuePair<string, string> entry in this) {
			result.Add (entry.Key, entry.Value);
		}
		return result;
	}
}
