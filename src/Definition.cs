/*
 * Builds an in-memory description of a ROM's maps from XML definition files kept in a folder under
 * Program Files. The constructor gets an xml id from ROM, finds the file whose xmlid element
 * matches it, and merges that file with its chain of includes into one document. From that
 * document it reads the ROM id, id address and memory model. It then creates a ValueScaling per
 * scaling element and a MapDescription per 2D or 3D table. A second pass over all tables fills in
 * addresses, scalings and axis details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Comparer
{
    public class Definition
    {
        public List<MapDescription> Maps { get; set; }
        public List<ValueScaling> Scalings { get; private set; }
        public string FileName { get; set; }
        public string RomId { get; private set; }
        public string RomIdAddress { get; private set; }
        public string MemoryModel { get; private set; }

        /// <summary>
        /// Starts and ends with a backslash so it can sit between the Program Files path and a file
        /// name, as the fallback in GetPath does.
        /// </summary>
        private const string DefinitionSubDirectory = "\\OpenECU\\EcuFlash\\rommetadata\\";

        public static string DefinitionDirectory { 
            get { 
                return Environment.GetFolderPath(
                    Environment.SpecialFolder.ProgramFiles) 
                        + DefinitionSubDirectory; 
            } 
        }

        public Definition(String fileName)
        {
            FileName = fileName;
            string xmlID = ROM.GetXmlId(FileName);
            // When no xml id is found, only FileName is set and Maps and Scalings remain null, so
            // callers must check them before iterating.
            if (xmlID != null)
            {
                Maps = new List<MapDescription>();
                Scalings = new List<ValueScaling>();
                XmlDocument doc = GetInclude(xmlID);
                // Order matters: GetId sets MemoryModel before CreateTables copies it into each
                // map, and UpdateTables can only fill maps that CreateTables has already added.
                GetId(doc);
                CreateTables(doc);
                UpdateTables(doc);
            }
        }

        /// <summary>
        /// Loads the file for an xml id and, recursively, every file named in its include elements.
        /// It returns one document in which the included file's root gains the including file's
        /// top-level nodes as extra children. Later lookups use GetElementsByTagName, which
        /// searches all descendants, so how deeply nodes are nested does not matter. Returns null
        /// for a null name.
        /// </summary>
        private XmlDocument GetInclude(String name)
        {
            if (name != null)
            {
                XmlTextReader reader = new XmlTextReader(GetPath(name));
                // Clearing XmlResolver on both the reader and the document stops external
                // resources such as DTDs from being fetched while loading.
                reader.XmlResolver = null;
                reader.Read();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(reader);
                reader.Close();

                foreach (XmlNode include in doc.GetElementsByTagName("include"))
                {
                    // The recursion resolves the included file's own includes before its nodes are
                    // merged here, so a chain of includes collapses into a single document.
                    XmlDocument childDoc = GetInclude(include.InnerText);
                    foreach(XmlNode xmlNode in doc.ChildNodes)
                    {
                        // Top-level nodes of the including file but its XML declaration are copied
                        // into the child document; appending to doc itself would leave the
                        // include's own nodes out.
                        if (xmlNode.NodeType != XmlNodeType.XmlDeclaration)
                            childDoc.DocumentElement.AppendChild(childDoc.ImportNode(xmlNode, true));
                    }
                    // Replacing doc inside the loop does not change the node list being
                    // iterated, which still belongs to the original including document.
                    doc = childDoc;
                }

                return doc;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Parses every .xml file under DefinitionDirectory and its subfolders until one has an
        /// xmlid element whose text equals name, and returns the first such path in the order
        /// Directory.GetFiles lists them. If none matches, it falls back to a file named after the
        /// id directly in DefinitionDirectory, whose existence is not checked here.
        /// </summary>
        private string GetPath(string name)
        {
            string[] allFiles = Directory.GetFiles(DefinitionDirectory, "*.xml", SearchOption.AllDirectories);
            foreach (string path in allFiles)
            {
                XmlTextReader reader = new XmlTextReader(path);
                reader.XmlResolver = null;
                reader.Read();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(reader);
                reader.Close();

                var match = from x in doc.GetElementsByTagName("xmlid").Cast<XmlNode>()
                            where x.InnerText == name
                            select x;
                XmlNode xmlNode = match.FirstOrDefault();
                if (xmlNode != null)
                {
                    return path;
                }
            }
            return DefinitionDirectory + name + ".xml";
        }

        /// <summary>
        /// Takes the text of the first internalidaddress, internalidhex and memmodel elements in
        /// document order. In a merged document the included file's elements come before those
        /// appended from the including file, so the included file's value is found first. Only the
        /// exact text 0 is skipped; an empty element still matches and gives an empty string. A
        /// property with no match keeps its previous value, which is null on a new object.
        /// </summary>
        private void GetId(XmlDocument doc)
        {
            var matchAddr = from x in doc.GetElementsByTagName("internalidaddress").Cast<XmlNode>()
                            where x.InnerText != null && x.InnerText != "0"
                            select x;
            XmlNode idAddrNode = matchAddr.FirstOrDefault();
            if (idAddrNode != null)
            {
                RomIdAddress = idAddrNode.InnerText;
            }
            var matchId = from x in doc.GetElementsByTagName("internalidhex").Cast<XmlNode>()
                          where x.InnerText != null && x.InnerText != "0"
                          select x;
            XmlNode idNode = matchId.FirstOrDefault();
            if (idNode != null)
            {
                RomId = idNode.InnerText;
            }
            var matchMemModel = from x in doc.GetElementsByTagName("memmodel").Cast<XmlNode>()
                                where x.InnerText != null && x.InnerText != "0"
                                select x;
            XmlNode memModelNode = matchMemModel.FirstOrDefault();
            if (memModelNode != null)
            {
                MemoryModel = memModelNode.InnerText;
            }
        }

        /// <summary>
        /// Adds one ValueScaling for each scaling element anywhere in the document, leaving any
        /// absent attribute null. Duplicate names are all kept, but UpdateTables and UpdateAxis
        /// take the first scaling with a given name, so the earliest in document order wins.
        /// </summary>
        private void CreateScalings(XmlDocument doc)
        {
            XmlNodeList scalingNodes = doc.GetElementsByTagName("scaling");
            foreach (XmlNode scalingNode in scalingNodes)
            {
                ValueScaling valueScaling = new ValueScaling();
                valueScaling.Name = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                      where x.Name == "name"
                                      select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.From = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                     where x.Name == "frexpr"
                                     select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.To = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                   where x.Name == "toexpr"
                                   select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.Unit = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                     where x.Name == "units"
                                     select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.Format = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                       where x.Name == "format"
                                       select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.Type = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                     where x.Name == "storagetype"
                                     select x).Select(x => x.Value).FirstOrDefault();
                valueScaling.Endian = (from x in scalingNode.Attributes.Cast<XmlAttribute>()
                                       where x.Name == "endian"
                                       select x).Select(x => x.Value).FirstOrDefault();
                Scalings.Add(valueScaling);
            }
        }

        /// <summary>
        /// Creates a MapDescription only for table elements whose type attribute is 2D or 3D. Other
        /// tables, including those with no type, produce no map but can still update a map of the
        /// same name in UpdateTables. Because GetElementsByTagName also returns nested tables, a
        /// nested table typed 2D or 3D becomes a map too.
        /// </summary>
        private void CreateTables(XmlDocument doc)
        {
            CreateScalings(doc);
            XmlNodeList tables = doc.GetElementsByTagName("table");
            string mapType;
            MapDescription map;
            foreach (XmlNode table in tables)
            {
                mapType = (from x in table.Attributes.Cast<XmlAttribute>() 
                             where x.Name == "type" select x).Select(x => x.Value).FirstOrDefault();
                if (mapType == "2D" || mapType == "3D")
                {
                    map = new MapDescription();
                    map.MemoryModel = MemoryModel;
                    map.Name = (from x in table.Attributes.Cast<XmlAttribute>()
                                where x.Name == "name"
                                select x).Select(x => x.Value).FirstOrDefault();
                    // This placeholder keeps Scale non-null even if no table with this name ever
                    // gives a scaling attribute.
                    map.Scale = new ValueScaling();
                    map.Axis = new List<AxisDescription>();
                    // Every child element of the table becomes an axis, named by its name
                    // attribute, which may be null.
                    foreach (XmlNode child in table.ChildNodes.OfType<XmlElement>())
                    {
                        AxisDescription ax = new AxisDescription();
                        ax.Name = (from x in child.Attributes.Cast<XmlAttribute>()
                                   where x.Name == "name"
                                   select x).Select(x => x.Value).FirstOrDefault();
                        ax.Scale = new ValueScaling();
                        map.Axis.Add(ax);
                    }
                    Maps.Add(map);
                }
            }
        }

        /// <summary>
        /// Applies every table element to all maps that share its name, in document order. A later
        /// table's non-null attributes overwrite earlier values, and absent attributes keep them.
        /// Example: a base table Fuel with address 1000 and scaling AFR, followed by an including
        /// file's Fuel with only address 2000 and no type, leaves the single Fuel map at address
        /// 2000 with scaling AFR. If both tables had a 2D or 3D type, there would be two Fuel maps,
        /// and both would receive the same updates.
        /// </summary>
        private void UpdateTables(XmlDocument doc)
        {
            XmlNodeList tables = doc.GetElementsByTagName("table");
            foreach (XmlNode table in tables)
            {
                string name = (from x in table.Attributes.Cast<XmlAttribute>()
                                where x.Name == "name"
                                select x).Select(x => x.Value).FirstOrDefault();
                // A table without a name attribute gives a null name and so matches maps whose
                // Name is also null.
                List<MapDescription> mapList = Maps.FindAll(x => x.Name == name);
                Action<MapDescription> UpdateMap = (aMap) =>
                {
                    string address = (from x in table.Attributes.Cast<XmlAttribute>()
                                      where x.Name == "address"
                                      select x).Select(x => x.Value).FirstOrDefault();
                    if (address != null)
                    {
                        aMap.Address = address;
                    }
                    string scaling = (from x in table.Attributes.Cast<XmlAttribute>()
                                      where x.Name == "scaling"
                                      select x).Select(x => x.Value).FirstOrDefault();
                    if (scaling != null)
                    {
                        ValueScaling valueScaling =
                            (from x in Scalings where x.Name == scaling
                                select x).FirstOrDefault();
                        if (valueScaling != null)
                        {
                            aMap.Scale = valueScaling;
                        }
                        else
                        {
                            // An unknown scaling name is still recorded on an empty scaling of
                            // the map's own so the name is not lost.
                            aMap.Scale = new ValueScaling { Name = scaling };
                        }
                    }
                    // Each of the map's axes is matched by name against this table's child
                    // elements, so an including file can override one axis without repeating the
                    // others.
                    foreach (AxisDescription axis in aMap.Axis)
                    {
                        UpdateAxis(table, axis);
                    }
                };
                mapList.ForEach(UpdateMap);
            }
        }

        /// <summary>
        /// Finds the first child element of the table whose name attribute equals the axis's name.
        /// It copies that element's type, address, elements and scaling onto the axis and keeps
        /// earlier values for any attribute the element lacks. A table with no matching child
        /// leaves the axis untouched. Example: a base axis RPM, followed by an including table
        /// whose RPM child has address 3000, ends with address 3000. Returns the same object it
        /// changed.
        /// </summary>
        private AxisDescription UpdateAxis(XmlNode table, AxisDescription current)
        {
            var query = from a in
                            from node in table.ChildNodes.OfType<XmlElement>()
                            from attrib in node.Attributes.Cast<XmlAttribute>()
                            select new { node, attrib }
                        where a.attrib.Name == "name" && a.attrib.Value == current.Name
                        select a.node;

            XmlNode child = query.FirstOrDefault();
            if (child != null)
            {
                string name = (from attrib in child.Attributes.Cast<XmlAttribute>()
                                where attrib.Name == "name"
                                select attrib).Select(x => x.Value).FirstOrDefault();
                if (name != null)
                {
                    current.Name = name;
                }
                string type = (from attrib in child.Attributes.Cast<XmlAttribute>()
                                where attrib.Name == "type"
                                select attrib).Select(x => x.Value).FirstOrDefault();
                if (type != null)
                {
                    current.Type = type;
                }
                string address = (from attrib in child.Attributes.Cast<XmlAttribute>()
                                    where attrib.Name == "address"
                                    select attrib).Select(x => x.Value).FirstOrDefault();
                if (address != null)
                {
                    current.Address = address;
                }
                string elements = (from attrib in child.Attributes.Cast<XmlAttribute>()
                                    where attrib.Name == "elements"
                                    select attrib).Select(x => x.Value).FirstOrDefault();
                if (elements != null)
                {
                    current.Elements = elements;
                }
                string scaling = (from x in child.Attributes.Cast<XmlAttribute>()
                                        where x.Name == "scaling"
                                        select x).Select(x => x.Value).FirstOrDefault();
                if (scaling != null)
                {
                    ValueScaling valueScaling =
                        (from x in Scalings
                            where x.Name == scaling
                            select x).FirstOrDefault();
                    if (valueScaling != null)
                    {
                        current.Scale = valueScaling;
                    }
                    else
                    {
                        // The name is kept on an empty scaling of the axis's own, so a scaling
                        // shared from Scalings is not renamed.
                        current.Scale = new ValueScaling { Name = scaling };
                    }
                }
            }
            return current;
        }

        /// <summary>
        /// Leaves every property unset, including FileName, with Maps and Scalings null.
        /// </summary>
        private Definition()
        {
        }
    }
}
