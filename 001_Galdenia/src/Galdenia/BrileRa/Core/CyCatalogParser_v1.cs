/*
 * Reads a catalog XML document in one forward pass and fills a CyCatalogData object with version,
 * prerequisite, vendor, product, mirror, license, release, package and new-product details.
 * ParseFile creates the reader and calls ReadHeader and then ReadBody. Each Read method expects
 * the shared reader to sit on its element, reads attributes there, and then advances, so the
 * methods must run in document order and the XML must follow that fixed element order. Relative
 * URLs are resolved against a base URL that the constructor forces to end in a slash. Problems are
 * reported through the ParseProblem event, and Error-level problems end the parse by throwing;
 * ParseFile catches them and sets HasParsingError on the data it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// This calls is used to parse the CyCatalog and store the information inside the CyCatolgData class.
    /// </summary>
    public class CyCatalogParser_v1
    {
        /// <summary>
        /// One reader is shared by every Read method and by RaiseParseError's line lookup;
        /// ParseFile creates and closes it, so the Read methods work only inside a ParseFile call.
        /// </summary>
        private XmlReader m_reader;
        #region Elements and attributes
        /// <summary>
        /// These names are compared case-sensitively with XmlReader.Name; "Version" names both
        /// package version elements and the children of NewProductVersion, and a few names
        /// ("Releases", "Release", "release", "date", "ID") are written inline in the methods
        /// instead.
        /// </summary>
        const string Catalog = "Catalog";
        const string Format = "Format";
        const string MinimumVersion = "MinimumVersion";
        const string MaximumVersion = "MaximumVersion";
        const string CurrentVersion = "CurrentVersion";
        const string CatalogVersion = "CatalogVersion";
        const string PrerequisiteInfo = "PrerequisiteInfo";
        const string Prerequisite = "Prerequisite";
        const string PrerequisiteID = "PrerequisiteID";
        const string DisplayName = "DisplayName";
        /// <summary>
        /// The attribute is looked up under exactly this spelling, so catalogs must use it as
        /// written.
        /// </summary>
        const string MininmumReleaseID = "MininmumReleaseID";
        const string BrileRaPrerequisite = "BrileRaPrerequisite";
        const string Mandatory = "Mandatory";
        const string Name = "Name";
        const string CDLink = "CDLink";
        const string Number = "Number";
        const string VenderInfo = "VenderInfo";
        const string MirrorSites = "MirrorSites";
        const string NewProductVersion = "NewProductVersion";
        const string URL = "URL";
        const string Size = "Size";
        const string Version = "Version";
        const string Licenses = "Licenses";
        const string License = "License";
        const string Package = "Package";
        const string PackageID = "PackageID";
        const string Display = "Display";
        const string Typical = "Typical";
        const string ExternalApp = "ExternalApp";
        const string LicenseRequirement = "LicenseRequirement";
        const string DependentOn = "DependentOn";
        const string ConflictsWith = "ConflictsWith";
        const string DepGroup = "DepGroup";
        const string DepPackage = "DepPackage";
        const string InstallerType = "InstallerType";
        const string Group = "Group";
        const string Groups = "Groups";
        const string IncludePackage = "IncludePackage";
        const string IncludeGroup = "IncludeGroup";
        const string DisplayRoot = "DisplayRoot";
        const string Description = "Description";
        const string DiskSpace = "DiskSpace";

        #endregion Elements and attributes
        /// <summary>
        /// Stays null until ReadMirrorInfo runs; after that it is a fresh list for the parse.
        /// </summary>
        private List<Uri> m_mirrors;
        /// <summary>
        /// ParseFile fills and returns this same instance, so the caller and any later parse with
        /// this parser share one object.
        /// </summary>
        private CyCatalogData m_catalogInfo = new CyCatalogData();
        /// <summary>
        /// Kept ending in '/' by FixBaseUrl so that relative URLs resolve beneath it.
        /// </summary>
        private Uri m_baseUrl;
        /// <summary>
        /// Serializes ParseProblem subscriptions and is passed along when the event is raised.
        /// </summary>
        private readonly object m_eventLock = new object();
        #region Public methods

        public List<Uri> Mirrors { get { return m_mirrors; } }
        public CyCatalogData CatalogInfo { get { return m_catalogInfo; } }

        /// <summary>
        /// Constructor for CyCatalogParser class.Accepts base url[url till CD] as the only argument.
        /// </summary>
        /// <param name="baseUrl">Accepts the baseUrl as the input parameter</param>
        public CyCatalogParser_v1(Uri baseUrl)
        {
            m_baseUrl = baseUrl;
            // This must happen before any parsing, because ReadReleases, ReadLicenses and
            // ReadVersions build absolute URLs from m_baseUrl.
            FixBaseUrl();
            // The flag starts false; ParseFile sets it to true only after a failed parse.
            this.m_catalogInfo.HasParsingError = false;
        }

        private void FixBaseUrl()
        {
            string tmpStr = m_baseUrl.ToString();
            // Without the slash, new Uri(base, relative) replaces the last path segment. For
            // example, a base path ending "/Rel/CD" resolves "lic.txt" to "/Rel/lic.txt", while
            // "/Rel/CD/" gives "/Rel/CD/lic.txt". ReadVersions also depends on the slash because
            // it joins URLs by string concatenation.
            if (!tmpStr.EndsWith("/"))
            {
                tmpStr = String.Format("{0}/", tmpStr);
            }
            m_baseUrl = new Uri(tmpStr);
        }

        /// <summary>
        /// This method calls the parse functions to parse the file. In this function the Xmlreader class [File Pointer]
        /// is created and passed to various functions to parse the information and store the information in the 
        /// CyCatalogData class.
        /// </summary>
        /// <param name="file">Accepts the Input file which has to be parsed</param>
        /// <returns>Returns the CyCatalogData class where the parsed information is stored</returns>
        public CyCatalogData ParseFile(string file)
        {
            // Records whether ReadHeader and ReadBody both finished without an exception.
            bool normalExit = true;
            //1. Initialize the XMLReader class
            XmlReaderSettings settings = new XmlReaderSettings();
            // Ignoring comments and whitespace matters because the Read methods test m_reader.Name
            // right after advancing; an indentation or comment node would stop their loops early.
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // The reader is created outside the try block, so an exception here reaches the caller
            // instead of being turned into HasParsingError.
            this.m_reader = XmlReader.Create(file, settings);

            // Any exception from either step ends up here and turns into HasParsingError. That
            // includes the plain Exception thrown by RaiseParseError for Error-level problems and
            // format exceptions from int, bool or Guid parsing.
            try
            {
                //2. Read the header of the Catalog File
                ReadHeader();

                //3. Parse the body information - Licence and other Release information and meta informaion.
                ReadBody();
            }
            catch (Exception ex)
            {
                // The CyErr instance is not kept; it is created only for what its constructor does
                // with the exception.
                new CyErr(ex);
                normalExit = false;
               
            }

            settings.ValidationEventHandler -= new ValidationEventHandler(settings_ValidationEventHandler);

            // Items added before the failure remain in m_catalogInfo, so the flag tells callers
            // the data may be incomplete.
            if (!normalExit)
            {
                m_catalogInfo.HasParsingError = true;
            }

            // The reader is closed on both the success and failure paths, and the same
            // m_catalogInfo instance is then returned.
            this.m_reader.Close();
            return m_catalogInfo;
        }

        /// <summary>
        /// Adds the severity and, when the reader supplies it, the current line number to the
        /// message, then raises ParseProblem. Warning returns so parsing goes on; Error throws so
        /// control unwinds to ParseFile's catch.
        /// </summary>
        private void RaiseParseError(CyXmlParseEventArgs args)
        {
            //Add the line number's also so that we can manually check the catalog.
            IXmlLineInfo ixmlObj = this.m_reader as IXmlLineInfo;
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("{0}:{1}\t", args.Level.ToString(), Environment.NewLine);
            if(ixmlObj != null)
                strBuilder.AppendFormat("Line: {0}{1}\t", ixmlObj.LineNumber, Environment.NewLine);
            strBuilder.Append(args.Message);
            
            CyXmlParseEventArgs e = new CyXmlParseEventArgs(strBuilder.ToString(), args.Level);
            CyTreeData.RaiseEvent(m_parseProblemEvent, this, e, m_eventLock);
            if (args.Level == XmlSeverityType.Error)
            {
                // The thrown Exception carries no message, because the details were already sent
                // out through the event above.
                throw new Exception(); 
            }
        }
        

        /// <summary>
        /// Turns a string error from a CyEventArgs&lt;string&gt; source into an Error-level parse
        /// problem, so it also ends the parse by throwing.
        /// </summary>
        void m_treeData_Error(object sender, CyEventArgs<string> e)
        {
            RaiseParseError(new CyXmlParseEventArgs(e.Item, XmlSeverityType.Error));
        }

        /// <summary>
        /// Only marks the result as erroneous; it neither raises ParseProblem nor throws, so
        /// parsing continues.
        /// </summary>
        void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            this.m_catalogInfo.HasParsingError = true;
        }

        /// <summary>
        /// Reported at Warning level, so RaiseParseError returns and the caller can skip the bad
        /// entry and carry on.
        /// </summary>
        void UrlNotAbsoluteWarning(string url)
        {
            string msg = "URL is not absolute: " + url;

            RaiseParseError(new CyXmlParseEventArgs(msg, XmlSeverityType.Warning));
        }

        /// <summary>
        /// Backing delegate for ParseProblem. The accessors below take m_eventLock, and the same
        /// lock is handed to CyTreeData.RaiseEvent.
        /// </summary>
        private event EventHandler<CyXmlParseEventArgs> m_parseProblemEvent;
        public event EventHandler<CyXmlParseEventArgs> ParseProblem 
        {
            add {lock(m_eventLock){m_parseProblemEvent += value;}}
            remove {lock (m_eventLock) { m_parseProblemEvent -= value; } }
        }


        #endregion Public methods

        #region Private methods

        /// <summary>
        /// This function takes care of parsing the header sections in the XML namely:
        /// 1.Catalog version information
        /// 2.Prerequisite information
        /// 3.Vender information
        /// 4.Product Infromation - Product Name and specific product ID for the product
        /// 5.Mirror site information - list of the mirror sites.[optional]
        /// </summary>
        private void ReadHeader()
        {
            // Consumes the Catalog start tag; the header elements follow as children in a fixed
            // order, and ReadBody's final ReadEndElement closes Catalog.
            m_reader.ReadStartElement(Catalog);

            ReadCatalogVersionInfo();
            ReadPrerequisiteInfo();
            ReadVenderInfo();
            ReadProductInfo();
            ReadMirrorInfo();
        }
        #region ReadHeader
        /// <summary>
        /// Parses the catalog version and sets the CyCatalogData variables
        /// </summary>
        private void ReadCatalogVersionInfo()
        {
            // Attributes are read while the reader still sits on CatalogVersion. A missing or
            // non-numeric Format makes int.Parse throw and ends the parse. MaximumVersion is not
            // read here.
            m_catalogInfo.FormatId = int.Parse(m_reader.GetAttribute(Format), CultureInfo.InvariantCulture);
            m_catalogInfo.MinimumVer = SafeVersionParse(m_reader.GetAttribute(MinimumVersion));
            m_catalogInfo.CurrentVer = SafeVersionParse(m_reader.GetAttribute(CurrentVersion));

            // For an empty element such as <CatalogVersion .../>, ReadStartElement moves past the
            // whole element, so no ReadEndElement follows. The Prerequisite, Release, License,
            // LicenseRequirement, DepGroup and DepPackage loops below work the same way.
            m_reader.ReadStartElement(CatalogVersion);
        }

        /// <summary>
        /// Parses the prerequisites, PrerequisiteID , Release, Mandatory, DisplayName and sets the prerequisite data in the CyCatalogData
        /// </summary>
        private void ReadPrerequisiteInfo()
        {
            m_reader.ReadStartElement(PrerequisiteInfo);
            // Each Prerequisite is treated as an empty element; the first node with another name
            // ends the loop and must be the PrerequisiteInfo end tag for the ReadEndElement below.
            while (m_reader.Name == Prerequisite)
            {
                string prerequisiteId = m_reader.GetAttribute(PrerequisiteID);
                string displayName = m_reader.GetAttribute(DisplayName);
                Version minimumVersion = SafeVersionParse(m_reader.GetAttribute(MinimumVersion));
                Version minimumReleaseId = SafeVersionParse(m_reader.GetAttribute(MininmumReleaseID));
                // bool.Parse accepts "true" or "false" in any letter case; a missing attribute
                // gives null, which throws and ends the parse.
                bool brileRaPrerequisite = bool.Parse(m_reader.GetAttribute(BrileRaPrerequisite));
                bool thisIsMandatory = bool.Parse(m_reader.GetAttribute(Mandatory));

                CyPrerequisiteData prerequisite = new CyPrerequisiteData(prerequisiteId, displayName, minimumVersion, minimumReleaseId, brileRaPrerequisite, thisIsMandatory);
                m_catalogInfo.AddPrerequisite(prerequisite);
                m_reader.ReadStartElement(Prerequisite);
            }
            m_reader.ReadEndElement();
        }

        private void ReadVenderInfo()
        {
            // Name is read from VenderInfo itself before stepping inside; its only expected child
            // is an optional Description.
            m_catalogInfo.Vender = m_reader.GetAttribute(Name);
            m_reader.ReadStartElement(VenderInfo);
            // ReadDescription returns an empty string when no Description element follows.
            m_catalogInfo.VenderDescription = ReadDescription();
            m_reader.ReadEndElement();
        }
        /// <summary>
        /// Parses the product information , that can also be called as BlanketID and also sets the product name.
        /// </summary>
        private void ReadProductInfo()
        {
            // The element's name is not checked: Name, CDLink and the GUID text come from whatever
            // element follows VenderInfo.
            m_catalogInfo.ProductName = m_reader.GetAttribute(Name);
            m_catalogInfo.OrderCDLink = m_reader.GetAttribute(CDLink);
            // A missing CDLink is stored as an empty string rather than null.
            if (m_catalogInfo.OrderCDLink == null) { m_catalogInfo.OrderCDLink = String.Empty; }

            // The text must be in a format System.Guid accepts, or the constructor throws and the
            // parse fails. ReadElementContentAsString also moves past the end tag.
            m_catalogInfo.ProductGuid = new Guid(m_reader.ReadElementContentAsString());
        }

        /// <summary>
        /// This method parses all the mirror sites to which the BrileRa will try to connects to get the information.
        /// </summary>
        private void ReadMirrorInfo()
        {
            // A new empty list is created first, so Mirrors is empty rather than null when
            // MirrorSites is absent.
            m_mirrors = new List<Uri>();
            // MirrorSites is optional; when the next element has another name, nothing is
            // consumed.
            if (m_reader.Name == MirrorSites)
            {
                // The text is split on newline, tab and space with empty pieces dropped. For
                // example, "X\n\t Y" yields the two entries X and Y regardless of indentation.
                string[]  strArray = m_reader.ReadElementContentAsString().Split("\n\t ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string uriString in strArray)
                {
                        // Mirror entries are not resolved against the base URL; a relative entry
                        // raises a warning and is left out of m_mirrors.
                        if (!Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
                        {
                            UrlNotAbsoluteWarning(uriString);
                            continue;
                        }
                        else
                        {
                        m_mirrors.Add(new Uri(uriString));
                        }
                }
            }
        }
        #endregion ReadHeader
        #region ReadBody
        /// <summary>
        /// This method parses the License, Releases and the Products.
        /// License - Licesne links provided in the Catalog.This will overwrite the licenses given in the Download Manager.
        /// Releases - The CyCatalog data can have the several releases that support different tools. The Releases are categorized based.
        /// Packages - The Products that are available to download for the end user.
        /// </summary>
        private void ReadBody()
        {
            // Order matters: licenses and releases must be stored before packages are read,
            // because ReadRequiredLicenses looks licenses up by name and ReadVReleases looks
            // releases up by ID in m_catalogInfo.
            ReadLicenses();
            ReadReleases();
            ReadPackages();
            // The optional NewProductVersion section comes after the packages; the ReadEndElement
            // that follows closes the Catalog element opened in ReadHeader.
            CheckIfNewProductAvailable();
            this.m_reader.ReadEndElement();
        }

        private void ReadReleases()
        {

            // An empty <Releases/> has no end tag, so ReadStartElement alone consumes it and no
            // ReadEndElement may follow.
            if (m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement("Releases");
                return;
            }

            this.m_reader.ReadStartElement("Releases");
            while (this.m_reader.Name == "Release")
            {
                string release = this.m_reader.GetAttribute(Name);
                string releaseDate = this.m_reader.GetAttribute("date");
                // A missing or invalid ID becomes 0, which ReadVReleases treats as no release.
                uint releaseId = GetReleaseID(this.m_reader.GetAttribute("ID"));
                string release_url = this.m_reader.GetAttribute(URL);
                // Relative release URLs are combined with the slash-terminated base, so
                // "notes/r1.html" resolves below the base directory.
                if (!Uri.IsWellFormedUriString(release_url, UriKind.Absolute))
                {
                    release_url = new Uri(m_baseUrl, release_url).ToString();
                }
                
                this.m_catalogInfo.AddReleases(new CyRelease(releaseId, release, releaseDate, release_url));
                m_reader.ReadStartElement("Release");
            }
            this.m_reader.ReadEndElement();
        }

        /// <summary>
        /// The whole section is optional, and any exception inside is caught and dropped, so a
        /// malformed update list neither raises ParseProblem nor sets HasParsingError.
        /// </summary>
        private void CheckIfNewProductAvailable()
        {
            try
            {
                //reading the product updates information
                if (this.m_reader.Name == NewProductVersion)
                {
                    this.m_reader.ReadStartElement(NewProductVersion);
                    // Each pass reads one child, and the loop stops at the NewProductVersion end
                    // tag.
                    while (this.m_reader.NodeType != XmlNodeType.EndElement)
                    {
                        ReadProductUpates();
                    }
                    this.m_reader.ReadEndElement();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the current child's attributes into a CyNewProduct; missing attributes arrive as
        /// null, and ReleaseName fills the productName argument.
        /// </summary>
        private void ReadProductUpates()
        {
            string releaseName = this.m_reader.GetAttribute("ReleaseName");
            string productID = this.m_reader.GetAttribute("ProductId");
            string releaseNotes = this.m_reader.GetAttribute("ReleaseNotes");
            string downloadLink = this.m_reader.GetAttribute("DownloadLink");
            string groupId = this.m_reader.GetAttribute("GroupId");
            this.m_catalogInfo.AddNewProduct(new CyNewProduct(releaseName, releaseNotes, downloadLink, productID, groupId));
            // Children are expected to be empty elements named Version; any other name makes
            // ReadStartElement throw, which CheckIfNewProductAvailable swallows.
            if (m_reader.NodeType != XmlNodeType.EndElement)
            {
                this.m_reader.ReadStartElement(Version);
            }
        }

        private void ReadLicenses()
        {
            //<Licenses />
            if (m_reader.IsEmptyElement)
            {
                // Same empty-element case as in ReadReleases: <Licenses/> is consumed by
                // ReadStartElement alone.
                m_reader.ReadStartElement(Licenses);
                return;
            }
            this.m_reader.ReadStartElement(Licenses);
            while (this.m_reader.Name == License)
            {
                string licenseUrl = m_reader.GetAttribute(URL);

                // Relative license URLs are combined with the slash-terminated base before being
                // turned into a Uri.
                if (!Uri.IsWellFormedUriString(licenseUrl, UriKind.Absolute))
                {
                    licenseUrl = new Uri(m_baseUrl, licenseUrl).ToString();
                }

                // The Name stored here is the key that ReadRequiredLicenses later passes to
                // GetLicenseByName.
                m_catalogInfo.AddLicense(new License(
                    m_reader.GetAttribute(Name), new Uri(licenseUrl)));
                this.m_reader.ReadStartElement(License);
            }
            this.m_reader.ReadEndElement();
        }

        private void ReadPackages()
        {
            string packageName; string display;
            bool isTypical;
            string packageId;
            bool isExternalApp = false;
            bool isMandatory = false;
            Package package;

            

            // Packages are direct children of Catalog with no wrapper element; the loop ends at
            // the first sibling not named Package.
            while (this.m_reader.Name == Package)
            {
                // Reset on each pass so one package's ExternalApp value doesn't carry over.
                // isMandatory needs no reset because TryParse always overwrites it, with false on
                // failure.
                isExternalApp = false;
                                              
                
                packageName = this.m_reader.GetAttribute(Name);
                display = this.m_reader.GetAttribute(Display);
                if (display != null)
                    display = packageName;
                
                // Typical is required: bool.Parse throws on a missing value and ends the parse.
                // Mandatory, by contrast, falls back to false.
                isTypical = bool.Parse(this.m_reader.GetAttribute(Typical));
                packageId = this.m_reader.GetAttribute(PackageID);
                bool.TryParse(this.m_reader.GetAttribute(Mandatory), out isMandatory);
                // ExternalApp is examined only when the element has more than three attributes; a
                // missing or unparsable value counts as false.
                if (this.m_reader.AttributeCount > 3)
                {
                    try
                    {
                        isExternalApp = bool.Parse(this.m_reader.GetAttribute(ExternalApp));
                    }
                    catch (Exception)
                    {
                        isExternalApp = false;
                    }
                }
                // In this class the catalog-wide flag is only ever set to true, so a single
                // external package marks the whole catalog.
                if (isExternalApp)
                {
                    m_catalogInfo.IsExternalPackageAvialable = true;
                }
                // After stepping inside, children are read in this order: optional Description,
                // LicenseRequirement elements, optional DependentOn and ConflictsWith, then
                // Version elements. Any other order leaves elements unread before the closing
                // ReadEndElement.
                this.m_reader.ReadStartElement(Package);
                package = new Package(packageName, isTypical, ReadDescription(), packageId, isExternalApp, isMandatory);
                this.ReadRequiredLicenses(package);
                package.Add(this.ReadDependencyInfo());
                ReadVersions(package);
                this.m_reader.ReadEndElement();
                // A package with no Version children is not added, even though its description,
                // licenses and dependencies were read.
                if (package.VersionsList.Count != 0)
                {
                    m_catalogInfo.AddPackage(package);
                }
            }
        }
        

        /// <summary>
        /// Names are gathered first and then resolved through GetLicenseByName; this depends on
        /// ReadLicenses having already filled the catalog.
        /// </summary>
        private void ReadRequiredLicenses(Package p)
        {
            List<string> licenseNames = new List<string>();
            while (this.m_reader.Name == LicenseRequirement)
            {
                licenseNames.Add(this.m_reader.GetAttribute(Name));
                this.m_reader.ReadStartElement(LicenseRequirement);
            }
            foreach (string licenseName in licenseNames)
            {
                p.Add(m_catalogInfo.GetLicenseByName(licenseName));
            }
        }

        private Dependency ReadDependencyInfo()
        {
            // A Dependency is always returned; it stays empty when neither DependentOn nor
            // ConflictsWith is present.
            Dependency dep = new Dependency(null);
            List<string> depGroups = new List<string>();
            List<string> conGroups = new List<string>();
            List<string[]> depPackages = new List<string[]>();
            List<string[]> conPackages = new List<string[]>();
            // DependentOn must come before ConflictsWith, and inside each, DepGroup elements must
            // come before DepPackage elements.
            if (this.m_reader.Name == DependentOn)
            {
                m_reader.ReadStartElement(DependentOn);
                depGroups.AddRange(ReadDepGroups());
                depPackages.AddRange(ReadDepPackages());
                m_reader.ReadEndElement();
            }
            if (this.m_reader.Name == ConflictsWith)
            {
                this.m_reader.ReadStartElement(ConflictsWith);
                conGroups.AddRange(ReadDepGroups());
                conPackages.AddRange(ReadDepPackages());
                m_reader.ReadEndElement();
            }

            foreach (string s in depGroups)
            {
                dep.AddDepGroupString(s);
            }

            foreach (string[] a in depPackages)
            {
                // Each array holds {name, min, max}. Null bounds pass through StringToVersion
                // unchanged, while any other text goes through SafeVersionParse, which ends the
                // parse if the text is malformed.
                dep.AddDepPackage
                    (new PackageRange(m_catalogInfo, a[0],
                        StringToVersion(a[1]), StringToVersion(a[2])));
            }

            foreach (string s in conGroups)
            {
                dep.AddConGroupString(s);
            }

            foreach (string[] a in conPackages)
            {
                dep.AddConPackage
                    (new PackageRange(m_catalogInfo, a[0],
                        StringToVersion(a[1]), StringToVersion(a[2])));
            }

            return dep;
        }

        /// <summary>
        /// Collects the Name attribute of each consecutive DepGroup element, which may be null when
        /// the attribute is missing.
        /// </summary>
        private List<string> ReadDepGroups()
        {
            List<string> depGroups = new List<string>();
            while (this.m_reader.Name == DepGroup)
            {
                string depGroup = this.m_reader.GetAttribute(Name);
                depGroups.Add(depGroup);
                this.m_reader.ReadStartElement(DepGroup);
            }
            return depGroups;
        }

        /// <summary>
        /// Returns one {name, min, max} triple per consecutive DepPackage. A missing attribute is
        /// null, not String.Empty, so it is kept as null: a missing Max with Min="1.0" takes the
        /// else branch and gives {name, "1.0", null}.
        /// </summary>
        private List<string[]> ReadDepPackages()
        {
            List<string[]> depPackages = new List<string[]>();
            while (this.m_reader.Name == DepPackage)
            {
                string depPackage, minV, maxV;
                depPackage = this.m_reader.GetAttribute(Name);
                minV = this.m_reader.GetAttribute(MinimumVersion);
                maxV = this.m_reader.GetAttribute(MaximumVersion);
                string[] tmp;
                // An empty or missing bound ends up null, so it stays open. Example: Min="1.0"
                // Max="" gives {name, "1.0", null}; Min="" Max="2.0" gives {name, null, "2.0"}.
                if (maxV == String.Empty)
                {
                    if (minV == String.Empty)
                    {
                        tmp = new string[] { depPackage, null, null };
                    }
                    else
                    {
                        tmp = new string[] { depPackage, minV, null };
                    }
                }
                else
                {
                    tmp = new string[] { depPackage, minV == String.Empty ? null : minV, maxV };
                }
                depPackages.Add(tmp);
                this.m_reader.ReadStartElement(DepPackage);
            }
            return depPackages;
        }

        /// <summary>
        /// Example: "42" gives 42, while null, "", "-3", "x" or a value above uint.MaxValue give 0.
        /// </summary>
        private uint GetReleaseID(string id)
        {
            uint resultID;
            if (uint.TryParse(id, out resultID))
            {
                return resultID;
            }
            else
            {
                return 0x0;
            }
        }

        /// <summary>
        /// Each Version element becomes a PackageVersion added to p, and installerType is reset on
        /// every pass.
        /// </summary>
        private void ReadVersions(Package p)
        {
            BrileRaType installerType = BrileRaType.NOT_SPECIFIED;
            while (this.m_reader.Name == Version)
            {
                installerType = BrileRaType.NOT_SPECIFIED;
                string versionName = this.m_reader.GetAttribute(Name);
                // Number is required: "2.1" parses, but a missing value or a single component such
                // as "2" makes SafeVersionParse end the parse.
                Version versionNumber = SafeVersionParse(this.m_reader.GetAttribute(Number));
                string url = this.m_reader.GetAttribute(URL);
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    // Unlike releases and licenses, relative URLs here are joined by plain
                    // concatenation, so "pkg/a.zip" becomes the base string followed by
                    // "pkg/a.zip".
                    url = m_baseUrl.ToString() + url;
                }
               
                Uri versionUrl = new Uri(url);

                // A missing, negative or non-numeric Size becomes 0 through GetSize.
                ulong size = GetSize(this.m_reader.GetAttribute(Size));
                // InstallerType and DiskSpace are only examined when more than four attributes are
                // present; a version without these attributes stays NOT_SPECIFIED.
                if (this.m_reader.AttributeCount > 4)
                {
                    string installerTypeStr = this.m_reader.GetAttribute(InstallerType);
                    if (installerTypeStr == null)
                    {
                        installerType = BrileRaType.NOT_SPECIFIED;
                    }
                    else
                    {
                        try
                        {
                            // The enum name is matched ignoring case, so names differing only in
                            // case give the same member; unknown names fall back to NOT_SPECIFIED.
                            installerType = (BrileRaType)Enum.Parse(installerType.GetType(), installerTypeStr, true);
                        }
                        catch (Exception)
                        {
                            installerType = BrileRaType.NOT_SPECIFIED;

                        }
                    }
                    // MoveToAttribute leaves the reader on the attribute node; the
                    // ReadStartElement below first moves to content, which returns the reader to
                    // the owning Version element.
                    if (this.m_reader.MoveToAttribute(DiskSpace))
                    {
                        int.Parse(this.m_reader.GetAttribute(DiskSpace));
                    }
                }

                this.m_reader.ReadStartElement(Version);
                // ReadChangelog runs after stepping into Version, so the text of the first child
                // element becomes the changelog whatever that element is named.
                PackageVersion pv = new PackageVersion(versionName, versionNumber, versionUrl, this.ReadChangelog(), installerType, size);
                pv.AddDep(ReadDependencyInfo());
                // Release references must come after the dependency info and before the Version
                // end tag.
                ReadVReleases(pv);
                p.Add(pv);
                this.m_reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Example: "1048576" gives 1048576, while a missing, negative or non-numeric value gives
        /// 0.
        /// </summary>
        ulong GetSize(string p)
        {
            ulong size;
            if (ulong.TryParse(p, out size))
            {
                return size;
            }
            return 0;
        }

        private string ReadChangelog()
        {
            // Returns the current element's text and moves past its end tag; an element with child
            // elements makes it throw.
            return this.m_reader.ReadElementContentAsString();
        }

        /// <summary>
        /// Each &lt;release&gt;ID&lt;/release&gt; child links pv to the release with that ID. The
        /// lowercase name differs from the Release entries inside Releases.
        /// </summary>
        private void ReadVReleases(PackageVersion pv)
        {
            uint resultID = 0x0;
            CyRelease vRelease = null;
            // Any exception here stops reading the references and is dropped, so the failure
            // neither raises ParseProblem nor sets HasParsingError.
            try
            {
                if (this.m_reader.Name != "release")
                {
                    return;
                }

                do
                {
                    // The sequence is: step onto the text node, read the ID from Value, move to
                    // the end tag with Read, then consume the end tag.
                    this.m_reader.ReadStartElement("release");
                    resultID = GetReleaseID(this.m_reader.Value);
                    // An ID of 0 (missing or invalid) or one with no matching release is skipped
                    // silently.
                    if (resultID != 0x0 && 
                        (vRelease = this.m_catalogInfo.GetReleaseByID(resultID)) != null)
                        vRelease.AddPackage(pv);
                    this.m_reader.Read();
                    this.m_reader.ReadEndElement();
                    resultID = 0x0;
                }
                while (this.m_reader.Name == "release");
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Description is optional; the reader is advanced only when it is present.
        /// </summary>
        private string ReadDescription()
        {
            string versionDescription = string.Empty;
            if (this.m_reader.Name == Description)
            {
                versionDescription = this.m_reader.ReadElementContentAsString();
            }
            return versionDescription;
        }

        /// <summary>
        /// This function is just a wrapper function to safely convert the string to Version type.
        /// If the parsing fails then this function raises the error
        /// </summary>
        /// <param name="s">Accepts a string which has to be colveted to the Version</param>
        /// <returns>Return the Version variable</returns>
        private Version SafeVersionParse(string s)
        {
            Version v;
            try
            {
                v = new Version(s);
            }
            catch
            {
                v = null;
                string msg = "Could not parse version: " + s;
                RaiseParseError(new CyXmlParseEventArgs(msg, XmlSeverityType.Error));
            }
            return v;
        }

        private Version StringToVersion(string s)
        {
            // Null passes through as an open bound instead of being reported as a parse error.
            return s == null ? null : SafeVersionParse(s);
        }

        #endregion ReadBody
        #endregion Private methods
    }
}
