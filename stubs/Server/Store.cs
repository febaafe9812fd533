// Part of the stand-in for the maker's portal, which can't be had here: the portal's data, held in memory
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Portal
{
	// One record of a table: column name to text. A missing column reads as "".
	public class Row : Dictionary<string, string>
	{
		public Row()
		{
		}

		public Row(Row copy)
			: base(copy)
		{
		}

		public string Get(string sColumn)
		{
			string sValue;
			return TryGetValue(sColumn, out sValue) && sValue != null ? sValue : string.Empty;
		}

		public int Int(string sColumn)
		{
			return Store.ToInt(Get(sColumn));
		}

		public bool Is(string sColumn, object value)
		{
			return Get(sColumn) == Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	// The tables of one server, seeded from the XML files of the data folder
	// (<data><table name="t"><row column="value" .../></table></data>), and its stored files,
	// copied into a temporary folder of its own so that uploads never touch the seed.
	// Callers hold Lock around every use.
	public class Store : IDisposable
	{
		private readonly Dictionary<string, List<Row>> m_tables = new Dictionary<string, List<Row>>();

		public object Lock { get; } = new object();
		public string FileFolder { get; }

		public Store(string sDataFolder)
		{
			foreach (string sFile in Directory.GetFiles(sDataFolder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
			{
				foreach (XElement table in XDocument.Load(sFile).Root.Elements("table"))
				{
					List<Row> lstRows = Table((string)table.Attribute("name"));
					foreach (XElement element in table.Elements("row"))
					{
						Row row = new Row();
						foreach (XAttribute attribute in element.Attributes())
						{
							row[attribute.Name.LocalName] = attribute.Value;
						}
						lstRows.Add(row);
					}
				}
			}

			FileFolder = Path.Combine(Path.GetTempPath(), "portal-files-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(FileFolder);
			string sSeedFiles = Path.Combine(sDataFolder, "files");
			if (Directory.Exists(sSeedFiles))
			{
				foreach (string sFile in Directory.GetFiles(sSeedFiles))
				{
					File.Copy(sFile, Path.Combine(FileFolder, Path.GetFileName(sFile)));
				}
			}
		}

		public List<Row> Table(string sName)
		{
			List<Row> lstRows;
			if (!m_tables.TryGetValue(sName, out lstRows))
			{
				lstRows = new List<Row>();
				m_tables[sName] = lstRows;
			}
			return lstRows;
		}

		public IEnumerable<Row> Where(string sTable, string sColumn, object value)
		{
			return Table(sTable).Where(r => r.Is(sColumn, value)).ToList();
		}

		public Row Find(string sTable, object id)
		{
			return Table(sTable).FirstOrDefault(r => r.Is("id", id));
		}

		// One more than the largest number in the column, so new records never reuse an id.
		public int NextId(string sTable, string sColumn = "id")
		{
			return Table(sTable).Select(r => r.Int(sColumn)).DefaultIfEmpty(0).Max() + 1;
		}

		public Row Add(string sTable, Row row)
		{
			Table(sTable).Add(row);
			return row;
		}

		// A deep copy of every table, for Restore to put back when an upload fails half way.
		public Dictionary<string, List<Row>> Snapshot()
		{
			return m_tables.ToDictionary(t => t.Key, t => t.Value.Select(r => new Row(r)).ToList());
		}

		public void Restore(Dictionary<string, List<Row>> snapshot)
		{
			m_tables.Clear();
			foreach (KeyValuePair<string, List<Row>> table in snapshot)
			{
				m_tables[table.Key] = table.Value;
			}
		}

		public Row Setting()
		{
			return Table("settings").FirstOrDefault() ?? new Row();
		}

		public static int ToInt(string sValue)
		{
			int iValue;
			if (int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
			{
				return iValue;
			}
			double dValue;
			if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
			{
				return (int)dValue;
			}
			return 0;
		}

		// The numbers of a list such as "91,92," or "91/"; anything else in it is skipped.
		public static List<int> ToIds(string sList)
		{
			List<int> lstIds = new List<int>();
			foreach (string sPart in (sList ?? string.Empty).Split(new[] { ',', '/', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int iId;
				if (int.TryParse(sPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out iId))
				{
					lstIds.Add(iId);
				}
			}
			return lstIds;
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(FileFolder, true);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
