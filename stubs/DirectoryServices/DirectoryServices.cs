/*
** Stand-in for Active Directory (System.DirectoryServices and its ActiveDirectory namespace). A
** directory service can't be had here, so this library holds just what ServicePointerUpgradeUtility
** calls. The directory is the LDIF file named by the environment variable DIRECTORY_LDIF: "dn: ..."
** starts an entry, each further "attribute: value" line adds a value, and a blank line ends it. The
** file is read at the first bind and written back after each CommitChanges, DeleteTree and Rename.
** As in the directory itself:
**   - LDAP://rootDSE gives defaultNamingContext, the first entry of the file;
**   - LDAP://<dn>, LDAP://<server>/<dn> and LDAP://<WKGUID=guid,dn> bind lazily, and DNs match
**     ignoring case; the last binds to the object that the dn entry's otherWellKnownObjects value
**     "B:32:<guid>:<target dn>" names;
**   - binding to an absent object throws DirectoryServicesCOMException at the first read;
**   - distinguishedName and name come from the entry's DN, and SchemaClassName is its last
**     objectClass;
**   - DomainController.FindOne names this machine.
*/
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
	/// <summary>
	/// One object of the directory: its DN and its attributes' values, in file order.
	/// </summary>
	internal class Entry
	{
		internal string Dn;
		internal readonly Dictionary<string, List<string>> Attributes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		internal string Rdn { get { return Dn.Split(',')[0]; } }
		internal string Parent { get { return Dn.Substring(Dn.IndexOf(',') + 1); } }

		internal List<string> Values(string name)
		{
			if (name.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
				return new List<string> { Dn };
			if (name.Equals("name", StringComparison.OrdinalIgnoreCase))
				return new List<string> { Rdn.Substring(Rdn.IndexOf('=') + 1) };
			List<string> values;
			return Attributes.TryGetValue(name, out values) ? values : new List<string>();
		}

		internal bool IsWithin(string dn)
		{
			return Dn.Equals(dn, StringComparison.OrdinalIgnoreCase) || Dn.EndsWith("," + dn, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// The directory's entries, read from and written back to the LDIF file.
	/// </summary>
	internal static class Ldif
	{
		private static List<Entry> entries;

		private static string FileName { get { return Environment.GetEnvironmentVariable("DIRECTORY_LDIF"); } }

		internal static List<Entry> Entries
		{
			get
			{
				if (entries == null)
				{
					entries = new List<Entry>();
					foreach (string line in File.ReadAllLines(FileName))
					{
						int colon = line.IndexOf(": ", StringComparison.Ordinal);
						if (colon < 0)
							continue;
						string name = line.Substring(0, colon), value = line.Substring(colon + 2);
						List<string> values;
						if (name.Equals("dn", StringComparison.OrdinalIgnoreCase))
							entries.Add(new Entry { Dn = value });
						else if (entries.Last().Attributes.TryGetValue(name, out values))
							values.Add(value);
						else
							entries.Last().Attributes[name] = new List<string> { value };
					}
				}
				return entries;
			}
		}

		internal static void Save()
		{
			using (StreamWriter writer = new StreamWriter(FileName))
				foreach (Entry entry in Entries)
				{
					writer.WriteLine("dn: " + entry.Dn);
					foreach (KeyValuePair<string, List<string>> attribute in entry.Attributes)
						foreach (string value in attribute.Value)
							writer.WriteLine(attribute.Key + ": " + value);
					writer.WriteLine();
				}
		}

		internal static Entry Find(string dn)
		{
			return Entries.FirstOrDefault(e => e.Dn.Equals(dn, StringComparison.OrdinalIgnoreCase));
		}

		internal static Entry Bind(string path)
		{
			string dn = path.Substring("LDAP://".Length);
			int slash = dn.IndexOf('/');
			if (slash >= 0 && dn.IndexOf('=') > slash)
				dn = dn.Substring(slash + 1);

			Entry entry;
			if (dn.Equals("rootDSE", StringComparison.OrdinalIgnoreCase))
			{
				entry = new Entry { Dn = string.Empty };
				entry.Attributes["defaultNamingContext"] = new List<string> { Entries[0].Dn };
			}
			else if (dn.StartsWith("<WKGUID=", StringComparison.OrdinalIgnoreCase))
			{
				string[] parts = dn.Substring(8, dn.Length - 9).Split(new[] { ',' }, 2);
				entry = Find(parts[1]);
				string target = entry == null ? null : entry.Values("otherWellKnownObjects")
					.FirstOrDefault(v => v.StartsWith("B:32:" + parts[0] + ":", StringComparison.OrdinalIgnoreCase));
				entry = target == null ? null : Find(target.Substring(38));
			}
			else
				entry = Find(dn);

			if (entry == null)
				throw new DirectoryServicesCOMException("There is no such object on the server.");
			return entry;
		}
	}

	public class DirectoryEntry : IDisposable
	{
		private readonly string path;
		private Entry entry;
		private bool disposed;

		public DirectoryEntry(string path)
		{
			this.path = path;
		}

		internal DirectoryEntry(Entry entry)
		{
			this.entry = entry;
		}

		private Entry Bound
		{
			get
			{
				if (disposed)
					throw new ObjectDisposedException(GetType().Name);
				if (entry == null)
					entry = Ldif.Bind(path);
				return entry;
			}
		}

		public string Name { get { return Bound.Rdn; } }

		public string SchemaClassName { get { return Bound.Values("objectClass").Last(); } }

		public PropertyCollection Properties { get { return new PropertyCollection(Bound); } }

		public DirectoryEntries Children { get { return new DirectoryEntries(Bound); } }

		public void CommitChanges()
		{
			if (!Ldif.Entries.Contains(Bound))
				Ldif.Entries.Add(Bound);
			Ldif.Save();
		}

		public void DeleteTree()
		{
			Ldif.Entries.RemoveAll(e => e.IsWithin(Bound.Dn));
			Ldif.Save();
		}

		/// <summary>
		/// Gives the object a new RDN under the same parent; the objects below it move with it.
		/// </summary>
		public void Rename(string newName)
		{
			string oldDn = Bound.Dn, newDn = newName + "," + Bound.Parent;
			foreach (Entry moved in Ldif.Entries.Where(e => e.IsWithin(oldDn)).ToList())
				moved.Dn = moved.Dn.Substring(0, moved.Dn.Length - oldDn.Length) + newDn;
			string[] rdn = newName.Split(new[] { '=' }, 2);
			Bound.Attributes[rdn[0]] = new List<string> { rdn[1] };
			Ldif.Save();
		}

		/// <summary>
		/// Releases the binding; the object can't be used after this.
		/// </summary>
		public void Dispose()
		{
			disposed = true;
		}
	}

	public class DirectoryEntries : IEnumerable
	{
		private readonly Entry parent;

		internal DirectoryEntries(Entry parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Makes a child object of the given class with its RDN attribute set; it is written to the
		/// directory by its CommitChanges.
		/// </summary>
		public DirectoryEntry Add(string name, string schemaClassName)
		{
			Entry child = new Entry { Dn = name + "," + parent.Dn };
			string[] rdn = name.Split(new[] { '=' }, 2);
			child.Attributes["objectClass"] = new List<string> { schemaClassName };
			child.Attributes[rdn[0]] = new List<string> { rdn[1] };
			return new DirectoryEntry(child);
		}

		public IEnumerator GetEnumerator()
		{
			return Ldif.Entries.Where(e => e.Parent.Equals(parent.Dn, StringComparison.OrdinalIgnoreCase) && e != parent)
				.Select(e => new DirectoryEntry(e)).ToList().GetEnumerator();
		}
	}

	public class PropertyCollection
	{
		private readonly Entry entry;

		internal PropertyCollection(Entry entry)
		{
			this.entry = entry;
		}

		public PropertyValueCollection this[string propertyName]
		{
			get { return new PropertyValueCollection(entry, propertyName); }
		}

		public ICollection PropertyNames
		{
			get { return entry.Attributes.Keys.Union(new[] { "distinguishedName", "name" }, StringComparer.OrdinalIgnoreCase).ToList(); }
		}
	}

	public class PropertyValueCollection : IEnumerable
	{
		private readonly Entry entry;
		private readonly string name;

		internal PropertyValueCollection(Entry entry, string name)
		{
			this.entry = entry;
			this.name = name;
		}

		public object this[int index]
		{
			get { return entry.Values(name)[index]; }
		}

		/// <summary>
		/// Null when the attribute has no value, the value when it has one, and an array when it has
		/// several.
		/// </summary>
		public object Value
		{
			get
			{
				List<string> values = entry.Values(name);
				if (values.Count == 0)
					return null;
				return values.Count == 1 ? values[0] : (object)values.ToArray<object>();
			}
			set { entry.Attributes[name] = new List<string> { value.ToString() }; }
		}

		public IEnumerator GetEnumerator()
		{
			return entry.Values(name).GetEnumerator();
		}
	}

	public class DirectoryServicesCOMException : COMException
	{
		public DirectoryServicesCOMException(string message) : base(message)
		{
		}
	}
}

namespace System.DirectoryServices.ActiveDirectory
{
	public enum DirectoryContextType
	{
		Domain
	}

	public class DirectoryContext
	{
		public DirectoryContext(DirectoryContextType contextType)
		{
		}
	}

	public class DomainController
	{
		public string Name { get; private set; }

		/// <summary>
		/// This machine is the domain's one controller.
		/// </summary>
		public static DomainController FindOne(DirectoryContext context)
		{
			return new DomainController { Name = Environment.MachineName };
		}
	}
}
