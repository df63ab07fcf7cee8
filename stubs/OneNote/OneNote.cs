// Stand-in for the running OneNote program behind its COM interop (Microsoft.Office.Interop.OneNote),
// which is not served here and needs COM. Every ApplicationClass of the process talks to the same
// notebook, as every connection talks to the one running OneNote: one notebook with one section
// whose one page is in view. Only what OneNoteHelper calls is here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.OneNote
{
    /// <summary>
    /// How deep GetHierarchy goes; the values are OneNote's own.
    /// </summary>
    public enum HierarchyScope
    {
        hsNotebooks = 2,
        hsSections = 3,
        hsPages = 4
    }

    public enum XMLSchema
    {
        xs2010 = 1
    }

    public enum NewPageStyle
    {
        npsDefault = 0
    }

    public enum PageInfo
    {
        piAll = 7
    }

    public interface Application
    {
        void GetHierarchy(string bstrStartNodeID, HierarchyScope hsScope, out string pbstrHierarchyXmlOut, XMLSchema xsSchema);
        void CreateNewPage(string bstrSectionID, out string pbstrPageID, NewPageStyle npsNewPageStyle);
        void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, PageInfo pageInfoToExport, XMLSchema xsSchema);
        void UpdatePageContent(string bstrPageChangesXmlIn, DateTime dateExpectedLastModified, XMLSchema xsSchema, bool force);
    }

    /// <summary>
    /// Its XML is in the namespace of the xs2010 schema, the one schema the scripts ask for.
    /// </summary>
    public class ApplicationClass : Application
    {
        private static readonly XNamespace one = "http://schemas.microsoft.com/office/onenote/2010/onenote";
        private static readonly XElement notebooks;
        private static readonly Dictionary<string, XElement> pages = new Dictionary<string, XElement>();
        private static readonly object gate = new object();

        static ApplicationClass()
        {
            XElement section = new XElement(one + "Section", new XAttribute("ID", NewId()), new XAttribute("name", "Notes"));
            notebooks = new XElement(one + "Notebooks", new XAttribute(XNamespace.Xmlns + "one", one),
                new XElement(one + "Notebook", new XAttribute("ID", NewId()), new XAttribute("name", "My Notebook"), section));
            AddPage(section).SetAttributeValue("isCurrentlyViewed", "true");
        }

        /// <summary>
        /// The node with that ID (the whole hierarchy for none), down to the scope's level:
        /// notebooks, sections or pages.
        /// </summary>
        public void GetHierarchy(string bstrStartNodeID, HierarchyScope hsScope, out string pbstrHierarchyXmlOut, XMLSchema xsSchema)
        {
            lock (gate)
            {
                XElement start = string.IsNullOrEmpty(bstrStartNodeID) ? notebooks : Node(bstrStartNodeID);
                XElement copy = new XElement(start);
                string[] levels = { "Notebook", "Section", "Page" };
                int deepest = (int)hsScope - (int)HierarchyScope.hsNotebooks;
                copy.Descendants().Where(d => Array.IndexOf(levels, d.Name.LocalName) > deepest).Remove();
                pbstrHierarchyXmlOut = copy.ToString();
            }
        }

        public void CreateNewPage(string bstrSectionID, out string pbstrPageID, NewPageStyle npsNewPageStyle)
        {
            lock (gate)
            {
                pbstrPageID = AddPage(Node(bstrSectionID)).Attribute("ID").Value;
            }
        }

        public void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, PageInfo pageInfoToExport, XMLSchema xsSchema)
        {
            lock (gate)
            {
                pbstrPageXmlOut = pages[bstrPageID].ToString();
            }
        }

        /// <summary>
        /// Keeps the page it is given and shows its text, a paragraph a line.
        /// </summary>
        public void UpdatePageContent(string bstrPageChangesXmlIn, DateTime dateExpectedLastModified, XMLSchema xsSchema, bool force)
        {
            XElement page = XElement.Parse(bstrPageChangesXmlIn);
            string id = page.Attribute("ID").Value;
            lock (gate)
            {
                if (!pages.ContainsKey(id))
                    throw new ArgumentException("The page does not exist: " + id);
                pages[id] = page;
            }
            Console.WriteLine("[OneNote] page " + id + ":");
            foreach (XElement paragraph in page.Descendants(one + "OE"))
                Console.WriteLine("[OneNote]   " + string.Concat(paragraph.Elements(one + "T").Select(t => t.Value)));
        }

        private static XElement Node(string id)
        {
            return notebooks.DescendantsAndSelf().FirstOrDefault(n => (string)n.Attribute("ID") == id)
                ?? throw new ArgumentException("The object does not exist: " + id);
        }

        private static XElement AddPage(XElement section)
        {
            string id = NewId();
            XElement page = new XElement(one + "Page", new XAttribute("ID", id), new XAttribute("name", ""));
            section.Add(page);
            pages[id] = new XElement(one + "Page", new XAttribute(XNamespace.Xmlns + "one", one), new XAttribute("ID", id), new XAttribute("name", ""));
            return page;
        }

        private static string NewId()
        {
            return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }
    }
}
