/*
 * Records what must be installed with a package and what conflicts with it, as package ranges and
 * as groups named by string. A group name is looked up on the root tree at once, and if the lookup
 * fails it waits in a pending list until the root raises AddGroup with that name. GetDeps and
 * FindDeps flatten the required packages and the required groups into one list.
 */
using System;
using System.Collections.Generic;
namespace Galdenia.BrileRa.Core
{
    public class Dependency
    {
        /// <summary>
        /// Serves both for looking up groups by name and as the source of AddGroup events for names
        /// not yet found.
        /// </summary>
        private CyTreeData m_root;

        private List<string> m_requiredGroupStrings = new List<string>();    //the groups that must be installed.
        private List<Group> m_requiredGroups = new List<Group>();    //the groups that must be installed.
        private List<PackageRange> m_requirePackage = new List<PackageRange>();  //the packages that must be installed

        private List<string> m_conflictGroupStrings = new List<string>();    //the groups that conflict
        private List<Group> m_conflictGroups = new List<Group>();    //the groups that conflict
        private List<PackageRange> m_conflictPackage = new List<PackageRange>();  //the packages that conflict
        public Dependency(CyTreeData root)
        {
            m_root = root;
        }
        public void AddDepPackage(PackageRange pr)
        {
            m_requirePackage.Add(pr);
        }
        public void AddDepGroupString(string groupName)
        {
            Group g = m_root.GetGroupByName(groupName);
            if (g == null)
            {
                // The handler is attached only while both pending lists are empty, so one
                // subscription serves every pending name; AddConGroupString makes the same check.
                if (m_conflictGroupStrings.Count == 0 && m_requiredGroupStrings.Count == 0)
                {
                    m_root.AddGroup += new EventHandler<CyEventArgs<Group>>(m_root_AddGroup);
                }
                m_requiredGroupStrings.Add(groupName);
            }
            else
            {
                m_requiredGroups.Add(g);
            }

        }

        public void AddConPackage(PackageRange pr)
        {
            m_conflictPackage.Add(pr);
        }
        /// <summary>
        /// Required packages come first, then the packages that each required group yields;
        /// conflicts play no part.
        /// </summary>
        public List<Package> GetDeps()
        {
            List<Package> l = new List<Package>();
            foreach (PackageRange pr in m_requirePackage)
            {
                l.Add(pr.Package);
            }
            foreach (Group g in m_requiredGroups)
            {
                l.AddRange(g.GetDeps());
            }
            return l;
        }
        public void AddConGroupString(string groupName)
        {
            Group g = m_root.GetGroupByName(groupName);
            if (g == null)
            {
                if (m_conflictGroupStrings.Count == 0 && m_requiredGroupStrings.Count == 0)
                {
                    m_root.AddGroup += new EventHandler<CyEventArgs<Group>>(m_root_AddGroup);
                }
                m_conflictGroupStrings.Add(groupName);
            }
            else
            {
                m_conflictGroups.Add(g);
            }
        }
        /// <summary>
        /// Runs for every group the root adds. A matching name is removed from its pending list
        /// first and then passed back through the add method, which repeats the lookup. Once both
        /// lists are empty the handler detaches; a new delegate still removes it because delegates
        /// with the same target and method compare equal.
        /// </summary>
        private void m_root_AddGroup(object sender, CyEventArgs<Group> e)
        {
            string name = e.Item.Name;
            if (m_requiredGroupStrings.Contains(name))
            {
                m_requiredGroupStrings.Remove(name);
                AddDepGroupString(name);
            }
            if (m_conflictGroupStrings.Contains(name))
            {
                m_conflictGroupStrings.Remove(name);
                AddConGroupString(name);
            }
            if (m_conflictGroupStrings.Count == 0 && m_requiredGroupStrings.Count == 0)
            {
                m_root.AddGroup -= new EventHandler<CyEventArgs<Group>>(m_root_AddGroup);
            }
        }

        /// <summary>
        /// Unlike GetDeps, this puts the group ranges first and appends the directly required
        /// ranges after them.
        /// </summary>
        internal List<PackageRange> FindDeps()
        {
            List<PackageRange> l = new List<PackageRange>();
            foreach (Group g in m_requiredGroups)
            {
                l.AddRange(g.FindDeps());
            }
            l.AddRange(m_requirePackage);
            return l;
        }
    }
}
