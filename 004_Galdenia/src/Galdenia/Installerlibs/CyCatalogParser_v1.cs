/*
 * Reads a version-1 catalog XML file in one forward pass and fills one CyCatalogData object with
 * the catalog's version, vendor, product, mirrors, licenses, releases and packages. ParseFile
 * builds a schema-validating reader and calls ReadHeader, then ReadBody. Each Read method consumes
 * exactly its element and leaves the reader on the next sibling, so the elements must appear in
 * the fixed order these methods are called. Licenses and releases are stored before packages
 * because packages look them up by name and by ID. Problems sent through RaiseParseError reach
 * ParseProblem subscribers; an Error also throws, and ParseFile catches it and records it as
 * HasParsingError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Galdenia.Installerlibs
{
    /// <summary>
    /// Argument for parse error events.
    /// </summary>
    public class CyXmlParseEventArgs : EventArgs
    {
        private string m_message;
        /// <summary>
        /// Message to pass to receivers.
        /// </summary>
        public string Message
        {
            get { return m_message; }
        }

        private XmlSeverityType m_level;
        /// <summary>
        /// Log level to pass to catchers.
        /// </summary>
        public XmlSeverityType Level
        {
            get { return m_level; }
        }

        public CyXmlParseEventArgs(string message, XmlSeverityType level)
        {
            m_message = message;
            m_level = level;
        }
    }

    /// <summary>
    /// Parser for reading CyCatalog files of Version 1.x, 
    /// The parser depends heavily on the order of tags as well as the well-formedness 
    /// of the XML files supplied.
    /// </summary>
	public class CyCatalogParser_v1
    {
        #region Constants

        private const string Catalog = "Catalog";
        private const string Format = "Format";
        private const string MinimumVersion = "MinimumVersion";
        private const string MaximumVersion = "MaximumVersion";
        private const string CurrentVersion = "CurrentVersion";
        private const string CatalogVersion = "CatalogVersion";

        private const string Name = "Name";
        private const string Number = "Number";

        // Vender tags
        private const string VenderInfo = "VenderInfo";

        // Mirror tags
        private const string MirrorSites = "MirrorSites";

        // ProductInfo tags
        private const string NewProductVersion = "NewProductVersion";
        private const string URL = "URL";
        private const string Version = "Version";

        // License tags
        private const string Licenses = "Licenses";
        private const string License = "License";

        // Package tags
        private const string Package = "Package";
        private const string Display = "Display";
        private const string Typical = "Typical";
        private const string ExternalApp = "ExternalApp";

        // Dependency tags
        private const string LicenseRequirement = "LicenseRequirement";
        private const string DependentOn = "DependentOn";
        private const string ConflictsWith = "ConflictsWith";
        private const string DepGroup = "DepGroup";
        private const string DepPackage = "DepPackage";

        // Version tags
        private const string InstallerType = "InstallerType";

        // Group tags
        private const string Group = "Group";
        private const string Groups = "Groups";
        private const string IncludePackage = "IncludePackage";
        private const string IncludeGroup = "IncludeGroup";
        private const string DisplayRoot = "DisplayRoot";

        // Description tags
        private const string Description = "Description";

        // DiskSpace tags
        private const string DiskSpace = "DiskSpace";

        #endregion

        #region Private Members

        // Readers and data objects
        private XmlReader m_reader;

        // Mirrors
        private List<Uri> m_mirrors=null;

        // BaseUrl
        private Uri m_baseUrl;

        #endregion

        #region Public Mebers

        /// <summary>
        /// A list of mirrors of the product.
        /// </summary>
        public List<Uri> Mirrors
        {
            // Null until ReadMirrorInfo runs during ParseFile, and it stays null if parsing stops
            // before that header step; afterwards it is an empty list when the catalog has no
            // MirrorSites element.
            get{ return m_mirrors;}
        }

        /// <summary>
        /// Created once per parser; ParseFile fills and returns this same instance, so CatalogInfo
        /// and the return value are one object.
        /// </summary>
        private CyCatalogData m_catalogInfo = new CyCatalogData();
        /// <summary>
        /// A CatalogData object containing catalog information.
        /// </summary>
        public CyCatalogData CatalogInfo
        {
            get{return m_catalogInfo;}
        }
        #endregion

        #region Events

        // parse progress
        private event EventHandler<CyXmlParseEventArgs> m_parseProblemEvent;

        /// <summary>
        /// A parse problem has raised. Either Error or Warning
        /// </summary>
        public event EventHandler<CyXmlParseEventArgs> ParseProblem
        {
            // Subscriptions change under m_eventLock, the same lock that RaiseParseError passes
            // along when it fires the event.
            add { lock (m_eventLock) { m_parseProblemEvent += value; } }
            remove { lock (m_eventLock) { m_parseProblemEvent -= value; } }
        }

        private readonly object m_eventLock = new object();

        #endregion

        /// <summary>
        /// Constructor needs the url of the base of the update site. This url is used for 
        /// relative urls in the catalog file.
        /// </summary>
        /// <param name="baseUrl">Url to the base directory of the remote update site.</param>
		public CyCatalogParser_v1(Uri baseUrl)
		{
            m_baseUrl = baseUrl;
            m_catalogInfo.HasParsingError = false;
		}

        #region XML Element Parsing

        /// <summary>
        /// Parse a catalog file.
        /// </summary>
        /// <param name="file">Full path to a file.</param>
        /// <returns>A catalog data object of the catalog information.</returns>
        public CyCatalogData ParseFile(String file)
        {
            bool success = true;

            // Setup reader
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            settings.ValidationType = ValidationType.Schema;
            // Validation uses the schema named by the document's own schema-location attributes;
            // with ReportValidationWarnings, warnings reach the handler as well as errors.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // Validation problems only set HasParsingError through this handler; they do not stop
            // the read, which ends early only when a Read method throws.
            settings.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);

            // XmlReader.Create is outside the try, so a missing or unreadable file throws out of
            // ParseFile instead of setting HasParsingError.
            m_reader = XmlReader.Create(file, settings);

            try
            {
                ReadHeader();
                ReadBody();
            }
            catch
            {
                // Any exception ends the read here, including the plain Exception that
                // RaiseParseError throws for Error-level problems; whatever was already added to
                // m_catalogInfo stays in it.
                success = false;
            }

            // A new delegate for the same method on this instance detaches the one added above,
            // because delegates compare by target and method.
            settings.ValidationEventHandler -= new ValidationEventHandler(settings_ValidationEventHandler);

            if (!success)
            {
                m_catalogInfo.HasParsingError = true;
            }
            
            m_reader.Close();

            return m_catalogInfo;
        }

        private void RaiseParseError(CyXmlParseEventArgs args)
        {
            IXmlLineInfo sender = m_reader as IXmlLineInfo;

            StringBuilder b = new StringBuilder();
            b.AppendFormat("{0}:{1}\t", args.Level.ToString(), Environment.NewLine);
            if (sender != null)
            {
                b.AppendFormat("Line: {0}{1}\t", sender.LineNumber, Environment.NewLine);
            }
            b.Append(args.Message);

            CyXmlParseEventArgs a2 = new CyXmlParseEventArgs(b.ToString(), args.Level);
            BrileRaBase.RaiseEvent(m_parseProblemEvent, this, a2, m_eventLock);
            // Errors throw after subscribers have been told, which unwinds to ParseFile's catch;
            // warnings return, so parsing carries on past, for example, a skipped mirror URL.
            if (args.Level == XmlSeverityType.Error)
            {
                throw new Exception();
            }
        }

        private void m_treeData_Error(object sender, CyEventArgs<string> e)
        {
            // Turns a string error event into an Error-level parse problem, so it also ends the
            // parse by throwing.
            RaiseParseError(new CyXmlParseEventArgs(e.Item, XmlSeverityType.Error));
        }

        private void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Only flags the result; the validation message and severity are not passed on to
            // ParseProblem.
            m_catalogInfo.HasParsingError = true;
        }

        private void UrlNotAbsoluteWarning(string url)
        {
            string message = "URL is not absolute: " + url;
            RaiseParseError(new CyXmlParseEventArgs(message, XmlSeverityType.Warning));
        }

        #endregion

        #region Reading Header Information

        /// <summary>
        /// Read the header of the catalog.xml, The header contains a mirror site list as well as product version information.
        /// </summary>
        private void ReadHeader()
        {
            // Consumes the Catalog start tag so the reader rests on its first child; each step
            // below reads attributes from the element the previous step left current, so this
            // order must match the document.
            m_reader.ReadStartElement(Catalog);
            ReadCatalogVersionInfo();
            ReadVenderInfo();
            ReadProductInfo();
            ReadMirrorInfo();
        }

        /// <summary>
        /// Read catalog version information, formats, versions, etc.
        /// </summary>
        private void ReadCatalogVersionInfo()
        {
            // Format is required: Int32.Parse throws on a missing or non-numeric value. A missing
            // or malformed MinimumVersion or CurrentVersion raises an Error through
            // SafeVersionParse, which also ends the parse.
            m_catalogInfo.FormatId = Int32.Parse(m_reader.GetAttribute(Format));
            m_catalogInfo.MinimumVer = SafeVersionParse(m_reader.GetAttribute(MinimumVersion));
            m_catalogInfo.CurrentVer = SafeVersionParse(m_reader.GetAttribute(CurrentVersion));
            // Attributes are read first because ReadStartElement moves past the element;
            // CatalogVersion is expected to have no children, since the next step reads
            // VenderInfo's attributes straight away.
            m_reader.ReadStartElement(CatalogVersion);
        }

        /// <summary>
        /// Read vender information.
        /// </summary>
        private void ReadVenderInfo()
        {
            m_catalogInfo.Vender = m_reader.GetAttribute(Name);
            m_reader.ReadStartElement(VenderInfo);
            // The Description child is optional; ReadEndElement then requires the VenderInfo end
            // tag to follow it directly.
            m_catalogInfo.VenderDescription = ReadDescription();
            m_reader.ReadEndElement();
        }

        /// <summary>
        /// Read product information and the current product version
        /// </summary>
        private void ReadProductInfo()
        {
            // No element name is checked: the Name attribute and text of whatever element follows
            // VenderInfo become the product name and GUID, and text that is not a GUID makes the
            // Guid constructor throw.
            m_catalogInfo.ProductName = m_reader.GetAttribute(Name);
            m_catalogInfo.ProductGuid = new Guid(m_reader.ReadElementContentAsString());
        }

        /// <summary>
        /// Read mirror site information.
        /// </summary>
        private void ReadMirrorInfo()
        {
            // The list is replaced before the name check, so Mirrors is empty, not null, when
            // MirrorSites is absent.
            m_mirrors = new List<Uri>();

            if (m_reader.Name != MirrorSites)
            {
                return;
            }

            string[] urlStrings = m_reader.ReadElementContentAsString().Split("\n\t ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in urlStrings)
            {
                // Relative entries produce a warning and are left out; a warning does not throw,
                // so the remaining entries are still read.
                if (!Uri.IsWellFormedUriString(str, UriKind.Absolute))
                {
                    UrlNotAbsoluteWarning(str);
                }
                else
                {
                    m_mirrors.Add(new Uri(str));
                }
            }           
        }

        #endregion

        #region Reading Body

        /// <summary>
        /// Read the main body of the catalog.
        /// </summary>
        private void ReadBody()
        {
            // Licenses and releases come before packages because ReadRequiredLicenses and
            // ReadVReleases resolve names and IDs against what these two calls stored; the final
            // ReadEndElement closes Catalog.
            ReadLicenses();
            ReadReleases();
            ReadPackages();
            CheckIfNewProductAvailable();
            m_reader.ReadEndElement();
        }

        private void ReadReleases()
        {
            // A self-closing Releases element has no end tag, so ReadStartElement alone consumes
            // it; in both branches, an element with another name makes ReadStartElement throw.
            if (m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement("Releases");
                return;
            }

            m_reader.ReadStartElement("Releases");
            while (m_reader.Name == "Release")
            {
                string releaseName = m_reader.GetAttribute(Name);
                string releaseDate = m_reader.GetAttribute("date");
                // A missing or non-numeric ID becomes 0, the value that ReadVReleases treats as no
                // release.
                uint releaseId = GetReleaseID(m_reader.GetAttribute("ID"));

                string url = m_reader.GetAttribute(URL);
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    url = m_baseUrl + url;
                }

                m_catalogInfo.AddReleases(new CyRelease(releaseId, releaseName, releaseDate, url));
                
                // Each Release is expected to be empty, so consuming its start tag moves to the
                // next sibling; the loop ends at the first element not named Release.
                m_reader.ReadStartElement("Release");
            }
            m_reader.ReadEndElement();
        }

        private void CheckIfNewProductAvailable()
        {
            // The section is optional, and any exception inside it is swallowed, so a malformed
            // NewProductVersion neither raises ParseProblem nor sets HasParsingError here.
            try
            {
                if (m_reader.Name != CyCatalogParser_v1.NewProductVersion)
                    return;

                m_reader.ReadStartElement(CyCatalogParser_v1.NewProductVersion);

                // Each pass consumes one child; a child not named Version makes ReadStartElement
                // throw, which ends the section through the catch below.
                while (m_reader.NodeType != XmlNodeType.EndElement)
                {
                    ReadProductUpates();
                }

                m_reader.ReadEndElement();
            }
            catch (Exception) { }
        }

        private void ReadProductUpates()
        {
            // Reads the three attributes of the current child, then consumes its start tag, which
            // for an empty Version element moves to the next sibling.
            string name = m_reader.GetAttribute(Name);
            string number = m_reader.GetAttribute(Number);
            string url = m_reader.GetAttribute(URL);

            if (m_reader.NodeType != XmlNodeType.EndElement)
                m_reader.ReadStartElement(CyCatalogParser_v1.Version);
        }

        /// <summary>
        /// Read the license list.
        /// </summary>
        private void ReadLicenses()
        {
            if (m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement(Licenses);
                return;
            }

            m_reader.ReadStartElement(Licenses);
            while (m_reader.Name == CyCatalogParser_v1.License)
            {
                string url = m_reader.GetAttribute(URL);
                // Relative license URLs get the base prepended as in ReadReleases; new Uri throws
                // if the combined text is still not a valid URI, which ends the parse.
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    url = m_baseUrl + url;
                }
                // Licenses are stored under their Name so that packages can later find them
                // through GetLicenseByName.
                m_catalogInfo.AddLicense(new License(m_reader.GetAttribute(Name),
                                                     new Uri(url)));
                m_reader.ReadStartElement(CyCatalogParser_v1.License);
            }
            m_reader.ReadEndElement();
        }

        /// <summary>
        /// Read the package list.
        /// </summary>
        private void ReadPackages()
        {
            // The loop ends at the first element not named Package, leaving NewProductVersion, if
            // present, for CheckIfNewProductAvailable.
            while (m_reader.Name == CyCatalogParser_v1.Package)
            {
                // Get attributes
                string name = m_reader.GetAttribute(Name);
                string display = m_reader.GetAttribute(Display);
                if (display != null)
                {
                    display = name;
                }
                // Typical is required: bool.Parse throws on a missing attribute or on text other
                // than true or false, ignoring case.
                bool typical = bool.Parse(m_reader.GetAttribute(Typical));

                bool isExternalApp = false;
                // ExternalApp is looked for only when the element has more than two attributes; a
                // missing or non-boolean value counts as false.
                if (m_reader.AttributeCount > 2)
                {
                    try
                    {
                        isExternalApp = bool.Parse(m_reader.GetAttribute(ExternalApp));
                    }
                    catch (Exception)
                    {
                        isExternalApp = false;
                    }
                }

                if (isExternalApp)
                {
                    // Set once any package is external; this parser never resets it.
                    m_catalogInfo.IsExternalPackageAvialable = true;
                }

                m_reader.ReadStartElement(CyCatalogParser_v1.Package);

                // Package object
                Package package =
                    new Package(name, typical, ReadDescription(), isExternalApp);
                // A package's children are read in a fixed order: an optional Description (taken
                // in the constructor call above), LicenseRequirement elements, optional
                // DependentOn and ConflictsWith, then Version elements.
                ReadRequiredLicenses(package);
                package.Add(ReadDependencyInfo());
                ReadVersions(package);

                // The end tag is consumed before the version check, so a skipped package still
                // leaves the reader on the next sibling.
                m_reader.ReadEndElement();

                // Add package to catalog info object
                if (package.VersionsList.Count == 0)
                {
                    // A package with no Version elements is dropped from the catalog.
                    continue;
                }
                m_catalogInfo.AddPackage(package);
            }
        }

        private void ReadRequiredLicenses(Package p)
        {
            List<string> licenses = new List<string>();

            // Parse file
            while (m_reader.Name == CyCatalogParser_v1.LicenseRequirement)
            {
                // Names are gathered first and resolved only after the loop; each
                // LicenseRequirement is expected to be empty.
                licenses.Add(m_reader.GetAttribute(Name));
                m_reader.ReadStartElement(CyCatalogParser_v1.LicenseRequirement);
            }

            // Resolve dependency
            foreach (string s in licenses)
            {
                // Resolution uses the licenses stored by ReadLicenses, which is why that section
                // must come first.
                p.Add(m_catalogInfo.GetLicenseByName(s));
            }
        }

        /// <summary>
        /// Get the dependency information for free-floating packages.
        /// </summary>
        /// <returns>Dependency object with Dependency & Conflict information.</returns>
        private Dependency ReadDependencyInfo()
        {      
            // Group names and package ranges are gathered as strings first and added afterwards.
            // Within DependentOn or ConflictsWith, every DepGroup must precede any DepPackage, and
            // DependentOn must precede ConflictsWith; out-of-order children stop the loops early,
            // and the following ReadEndElement throws.
            Dependency d = new Dependency(null);

            // Unresolved dependency structures
            List<string> tmpDepGroups = new List<string>();
            List<string> tmpConGroups = new List<string>();
            List<string[]> tmpDepPackages = new List<string[]>();
            List<string[]> tmpConPackages = new List<string[]>();

            // Dependency
            if (m_reader.Name == CyCatalogParser_v1.DependentOn)
            {
                m_reader.ReadStartElement(CyCatalogParser_v1.DependentOn);
                tmpDepGroups.AddRange(ReadDepGroups());
                tmpDepPackages.AddRange(ReadDepPackages());
                m_reader.ReadEndElement();
            }
            // Conflict
            if (m_reader.Name == CyCatalogParser_v1.ConflictsWith)
            {
                m_reader.ReadStartElement(CyCatalogParser_v1.ConflictsWith);
                tmpConGroups.AddRange(ReadDepGroups());
                tmpConPackages.AddRange(ReadDepPackages());
                m_reader.ReadEndElement();
            }

            foreach (string s in tmpDepGroups)
            {
                d.AddDepGroupString(s);
            }
            foreach (string[] strs in tmpDepPackages)
            {
                // A null bound from ReadDepPackages becomes a null Version through
                // StringToVersion, so an open end does not raise an error.
                d.AddDepPackage(new PackageRange(m_catalogInfo, strs[0], StringToVersion(strs[1]), StringToVersion(strs[2])));
            }
            foreach (string s in tmpConGroups)
            {
                d.AddConGroupString(s);
            }
            foreach (string[] strs in tmpConPackages)
            {
                d.AddConPackage(new PackageRange(m_catalogInfo, strs[0], StringToVersion(strs[1]), StringToVersion(strs[2])));
            }

            return d;
        }

        /// <summary>
        /// Read a list of groups this group or package depends on.
        /// </summary>
        /// <returns>The names of the groups.</returns>
        private List<string> ReadDepGroups()
        {
            List<string> l = new List<string>();
            while (m_reader.Name == CyCatalogParser_v1.DepGroup)
            {
                l.Add(m_reader.GetAttribute(Name));
                m_reader.ReadStartElement(CyCatalogParser_v1.DepGroup);
            }
            return l;
        }

        /// <summary>
        /// Read a list of packages this group or package depends on.
        /// </summary>
        /// <returns>Name, minimum and maximum version of each package.</returns>
        private List<string[]> ReadDepPackages()
        {
            List<string[]> l = new List<string[]>();
            while (m_reader.Name == CyCatalogParser_v1.DepPackage)
            {
                // GetAttribute returns null for a missing attribute, so the string.Empty checks
                // below only match attributes written with an empty value.
                string name = m_reader.GetAttribute(Name),
                       minVer = m_reader.GetAttribute(MinimumVersion),
                       maxVer = m_reader.GetAttribute(MaximumVersion);

                string[] entry;
                // Examples: MinimumVersion 1.0 with an empty MaximumVersion gives name, 1.0, null;
                // both empty give name, null, null. An empty MinimumVersion with a non-empty
                // MaximumVersion keeps the empty string, which later fails version parsing and
                // raises an Error.
                if (maxVer == string.Empty)
                {
                    if (minVer == string.Empty)
                    {
                        entry = new string[] { name, null, null };
                    }
                    else
                    {
                        entry = new string[] { name, minVer, null };
                    }
                }
                else
                {
                    entry = new string[] { name, minVer, maxVer };
                }

                l.Add(entry);

                m_reader.ReadStartElement(CyCatalogParser_v1.DepPackage);
            }
            return l;
        }

        /// <summary>
        /// Read the list of versions for a particular package.
        /// </summary>
        /// <param name="p">Package to add the versions to.</param>
        private void ReadVersions(Package p)
        {
            string version, url;
            Version ver;
            Uri uri;
            BrileRaType it = BrileRaType.NOT_SPECIFIED;

            // Versions
            while (m_reader.Name == CyCatalogParser_v1.Version)
            {
                // Reset for each Version so that an installer type from an earlier element does
                // not carry over to one without InstallerType.
                it = BrileRaType.NOT_SPECIFIED;
                // Version number
                version = m_reader.GetAttribute(Name);
                // Number must parse as a Version; a missing or malformed value raises an Error and
                // ends the parse.
                ver = SafeVersionParse(m_reader.GetAttribute(Number));

                // Installer URL
                string url1 = m_reader.GetAttribute(URL); 
                // Relative installer URLs are combined with the base as in ReadReleases.
                if (!Uri.IsWellFormedUriString(url1, UriKind.Absolute))
                {
                    url1 = m_baseUrl + url1;
                } 
                uri = new Uri(url1);

                // Installer Type
                if (m_reader.AttributeCount > 3)
                {
                    // InstallerType and DiskSpace are looked at only when the element has more
                    // than three attributes. The type is matched to a BrileRaType name ignoring
                    // case, and an unknown name falls back to NOT_SPECIFIED.
                    url = m_reader.GetAttribute(InstallerType);
                    if (url == null)
                    {
                        it = BrileRaType.NOT_SPECIFIED;
                    }
                    else
                    {
                        try
                        {
                            it = (BrileRaType)Enum.Parse(it.GetType(), url, true);
                        }
                        catch (System.Exception)
                        {
                            it = BrileRaType.NOT_SPECIFIED;
                        }
                    }
                    
                    // Get Disk Space requirement
                    if (m_reader.MoveToAttribute(CyCatalogParser_v1.DiskSpace))
                    {
                        // MoveToAttribute leaves the reader on the attribute node; the
                        // ReadStartElement below first returns to the owning element, so the start
                        // tag is still consumed. A non-numeric DiskSpace makes Int32.Parse throw
                        // and ends the parse.
                        string s = m_reader.GetAttribute(CyCatalogParser_v1.DiskSpace);
                        int diskSpace = Int32.Parse(s);
                    }
                }

                m_reader.ReadStartElement(CyCatalogParser_v1.Version);

                // Version object
                PackageVersion pv = new PackageVersion(version, ver, uri, ReadChangelog(), it);
                
                // Version children come in this order: the change log element (read by
                // ReadChangelog whatever its name), optional dependency elements, any release
                // elements, then the Version end tag.
                pv.AddDep(ReadDependencyInfo());

                // Get all the release categories for this version
                ReadVReleases(pv);

                p.Add(pv);

                m_reader.ReadEndElement();
            }
        }

        private string ReadChangelog()
        {
            // Reads the text of the current element whatever its name and moves past its end tag;
            // an element with child elements makes it throw.
            return m_reader.ReadElementContentAsString() ;
        }


        private void ReadVReleases(PackageVersion pv)
        {
            uint releaseId = 0;
            CyRelease r = null;

            // Any exception inside quietly stops collecting releases for this version; it neither
            // raises ParseProblem nor sets HasParsingError.
            try
            {
                // Lowercase release elements inside a Version are distinct from the Release
                // elements under Releases; each one holds a release ID as its text.
                if (m_reader.Name != "release")
                {
                    return;
                }

                do
                {
                    m_reader.ReadStartElement("release");
                    // After the start tag the reader is on the text node, whose Value is the ID. A
                    // release element with text 3 adds this version to the Release read with ID 3,
                    // while text that is not a number gives 0 and is skipped.
                    releaseId = GetReleaseID(m_reader.Value);

                    if (releaseId != 0)
                    {
                        r = m_catalogInfo.GetReleaseByID(releaseId);
                        // An ID with no matching Release is ignored.
                        if (r != null)
                        {
                            r.AddPackage(pv);
                        }
                    }
                    // Read steps past the text node so that ReadEndElement can close the release
                    // element.
                    m_reader.Read();
                    m_reader.ReadEndElement();
                    releaseId = 0;
                } while (m_reader.Name == "release");

            }
            catch (System.Exception ) { }
        }

        private uint GetReleaseID(string id)
        {
            uint iReleaseID;

            // Examples: 12 gives 12; -1, abc, an empty string or null give 0, which callers treat
            // as no release.
            if (UInt32.TryParse(id, out iReleaseID))
            {
                return iReleaseID;
            }

            return 0;

      }

        #endregion

        /// <summary>
        /// Read package description.
        /// </summary>
        /// <returns>The description, or an empty string.</returns>
        private string ReadDescription()
        {
            string description = string.Empty;
            // The element is optional: when the current element is not Description, the reader is
            // left where it is.
            if (m_reader.Name == CyCatalogParser_v1.Description)
            {
                description = m_reader.ReadElementContentAsString();
            }
            return description;
        }

        /// <summary>
        /// Encapsulation of the Version c'tor that catches all exceptions when parsing bad versions.
        /// </summary>
        /// <param name="s">Version string.</param>
        private Version SafeVersionParse(string s)
		{
			Version v;

			try
			{
				// Version needs at least major and minor parts: 1.2 parses, while 1, an empty
				// string or null throw.
				v = new Version(s);
			}
			catch
			{
                v = null;
				string message = "Could not parse version: " + s;
                // RaiseParseError throws for the Error level, so the null set above is never
                // returned; the failure ends the whole parse.
                RaiseParseError(new CyXmlParseEventArgs(message, XmlSeverityType.Error));
			}

			return v;
		}

        /// <summary>
        /// Parses a version string, returning null for a missing one.
        /// </summary>
        /// <param name="s">Version string.</param>
        private Version StringToVersion(string s)
        {
            // A missing bound stays null here instead of going to SafeVersionParse, where null
            // would be a parse error.
            if (s == null)
            {
                return null;
            }

            return SafeVersionParse(s);
        }
    }
}
