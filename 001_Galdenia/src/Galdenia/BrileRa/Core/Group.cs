/*
 * Models a named group in the catalog tree that holds subgroups or includes packages and other
 * groups. Creating a group registers it with the root. An included group named before it exists is
 * kept as a string and resolved when the root raises AddGroup. FindDeps and GetDeps walk the
 * structure recursively: a group with subgroups answers only from them, and any other group
 * answers from its included groups and packages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace Galdenia.BrileRa.Core
{
    public class Group : HasName, GetTreeData
    {

        private string m_name;
        private string m_description;

        private CyTreeData m_root;

        private List<Group> m_subGroups = new List<Group>();
        private List<Package> m_includePackages = new List<Package>();
        private List<Group> m_includeGroups = new List<Group>();

        /// <summary>
        /// Included group names the root could not find yet; while this list is non-empty the group
        /// is subscribed to AddGroup.
        /// </summary>
        private List<string> m_includeGroupStrings = new List<string>();

        public Group(CyTreeData root, string name, string description)
        {
            m_root = root;
            m_name = name;
            m_description = description;
            // Registration happens inside the constructor, so the root holds the group before any
            // subgroups or includes are added.
            root.Add(this);
        }

        public string Name
        {
            get
            {
                return m_name;
            }

        }
        public string DisplayName
        {
            get
            {
                return Name;
            }

        }
        public string Description
        {
            get
            {
                return m_description;
            }
        }

        public IEnumerable<Group> SubGroups
        {
            get
            {
                return m_subGroups;
            }
        }

        /// <summary>
        /// Gets the packages that are associated with this group object.
        /// </summary>
        public IEnumerable<Package> IncludedPackages
        {
            get
            {
                return m_includePackages;
            }
        }
        public void AddInclude(Package p)
        {
            // Packages can be included only while no group has been included, so package includes
            // must come before any group include resolves.
            Trace.Assert(m_includeGroups.Count == 0);
            m_includePackages.Add(p);
        }
        public void AddInclude(string groupName)
        {
            Group g = m_root.GetGroupByName(groupName);
            if (g == null)
            {
                // The handler is attached only for the first pending name, so it is never attached
                // twice while names are waiting.
                if (m_includeGroupStrings.Count == 0)
                {
                    m_root.AddGroup += new EventHandler<CyEventArgs<Group>>(m_root_AddGroup);
                }
                m_includeGroupStrings.Add(groupName);
            }
            else
            {
                m_includeGroups.Add(g);
            }
        }

        /// <summary>
        /// Groups this one is not waiting for are ignored. A match leaves the pending list and goes
        /// back through AddInclude, which looks the name up again and stores the group.
        /// </summary>
        private void m_root_AddGroup(object sender, CyEventArgs<Group> e)
        {
            if (m_includeGroupStrings.Contains(e.Item.Name))
            {
                m_includeGroupStrings.Remove(e.Item.Name);
                AddInclude(e.Item.Name);
                // The handler is detached once no name is pending.
                if (m_includeGroupStrings.Count == 0)
                {
                    m_root.AddGroup -= new EventHandler<CyEventArgs<Group>>(m_root_AddGroup);
                }
            }
        }
        public void AddSubGroup(Group g)
        {
            m_subGroups.Add(g);
        }

        internal List<PackageRange> FindDeps()
        {
            List<PackageRange> l = new List<PackageRange>();
            // When any subgroups exist, this group's own included groups and packages are not
            // visited.
            if (m_subGroups.Count != 0)
            {
                foreach (Group sg in m_subGroups)
                {
                    l.AddRange(sg.FindDeps());
                }
            }
            else
            {
                foreach (Group g in m_includeGroups)
                {
                    l.AddRange(g.FindDeps());
                }
                // Each package contributes its own ranges through its FindDeps, whereas GetDeps
                // adds the package itself.
                foreach (Package p in m_includePackages)
                {
                    l.AddRange(p.FindDeps());
                }
            }
            return l;
        }
        internal List<Package> GetDeps()
        {
            List<Package> l = new List<Package>();
            if (m_subGroups.Count != 0)
            {
                foreach (Group sg in m_subGroups)
                {
                    l.AddRange(sg.GetDeps());
                }
            }
            else
            {
                foreach (Group g in m_includeGroups)
                {
                    l.AddRange(g.GetDeps());
                }
                foreach (Package p in m_includePackages)
                {
                    l.Add(p);
                }
            }
            return l;
        }
        /// <summary>
        /// These accessors present the group as tree data, with the name as the title and the
        /// description as the body.
        /// </summary>
        public string GetTitle1
        {
            get
            {
                return Name;
            }
        }

        public string GetTitle2
        {
            get
            {
                return "";
            }
        }

        public string GetBodyText
        {
            get
            {
                return Description;
            }
        }
    }
}
