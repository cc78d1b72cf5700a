using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class Layout
    {
        [DataMember(Name = "ownerID")]
        public string OwnerId { get; private set; }

        // If this is false then also recheck client-side code
        [DataMember(Name = "isMasked")]
        public bool IsMasked { get; private set; }

        /// <summary>
        /// The set removes duplicate page indexes when several areas share a page.
        /// </summary>
        [DataMember(Name="MaskedPages")]
        public HashSet<int> MaskedPages { get; private set; }

        [DataMember(Name = "tabs")]
        private List<LayoutTab> _layoutTabs = new List<LayoutTab>();        

        public CscMaskingSettings MaskingSettings { get; }

        [DataMember(Name = "supportForceValid")]
        private bool _supportForceValid = true;

        /// <summary>
        /// A null list is rebuilt on first read; it can only be rebuilt once the project, class and
        /// form are set.
        /// </summary>
        public List<LayoutTab> LayoutTabs { 
            get 
            {
                if(_layoutTabs == null)
                {
                    LoadLayoutTabs();
                }
                return _layoutTabs; 
            } 
            private set { _layoutTabs = value; } 
        }

        public CscValidationForm CscValidationForm { get; }
        public CscVerificationForm CscVerificationForm { get; }
        protected DocClass DocClass { get; }
        protected Project Project { get; }
        public Layout(LoginModule loginModule, CscClass cscClass, CscVerificationForm verificationForm)
        {
            OwnerId = null;
            MaskedPages = new HashSet<int>();
            // The field initializer has already created the list, so it is not rebuilt lazily
            // here.
            LayoutTabs.Add(new LayoutTab(loginModule, cscClass, verificationForm));
            CscVerificationForm = verificationForm;
        }

        public Layout(Project project, DocClass docClass, CscValidationForm validationForm)
        {
            _supportForceValid = validationForm.SupportForceValid;
            MaskingSettings = validationForm.MaskingSettings;

            MaskedPages = new HashSet<int>();
            CscMaskedAreas maskedAreas = MaskingSettings.MaskedAreas;
            int count = maskedAreas.Count;
            IsMasked = (count > 0);
            for (int i = 0; i < count; i++)
            {
                // Each masked area adds only its page index; an area's position on the page is not
                // serialized.
                MaskedPages.Add(((CscMaskedArea) maskedAreas.get_ItemByIndex(i)).PageIndex);
            }

            // This Layout object corresponds to the doc class
            OwnerId = validationForm.OwnerClassId.ToString();

            Project = project;
            DocClass = docClass;
            CscValidationForm = validationForm;
            
            // On a class mismatch the tabs are left null and are not loaded here; the first read
            // of LayoutTabs tries to load them.
            if (docClass.CscClass.ClassID != validationForm.OwnerClassId)
            {
                // the active class does not match user selection
                // ignore the user's selection
                LayoutTabs = null;
                return;
            }

            LoadLayoutTabs();
        }

        private void LoadLayoutTabs()
        {
            // DocClass is used before its null check, so a layout with a project but no DocClass
            // throws here.
            if (Project != null && DocClass.CscClass != null && CscValidationForm != null)
            {
                LayoutTabs = new List<LayoutTab>();
                CscValidationTabs validationTabs = CscValidationForm.ValidationTabs;
                for (int i = 0, c = validationTabs.Count; i < c; i++)
                {
                    CscValidationTab validationTab = validationTabs.get_ItemByIndex(i);
                    LayoutTabs.Add(new LayoutTab(Project, DocClass, validationTab));
                }
                // Tabs are sorted by LayoutTab's own comparison, not kept in form order.
                LayoutTabs.Sort();
            }
        }

        /// <summary>
        /// Find the component with the matching field name in LayoutTabs. 
        /// </summary>
        /// <param name="fieldName">Field name of FieldDef.</param>
        /// <returns>FieldDef object with the matching field name; otherwise, return null.</returns>
        public FieldDef FindFieldDefByname(string fieldName)
        {
            // Find key from top form.
            foreach (LayoutTab tab in LayoutTabs)
            {
                foreach (var field in tab.FieldDefs )
                {
                    // A field with a null name throws here.
                    if (field.Name.Equals(fieldName))
                    {
                        return field;
                    }
                }
                foreach (var grp in tab.Groups)
                {
                    foreach (var field in grp.Fields)
                    {
                        if (field.Name.Equals(fieldName))
                        {
                            return field;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Find the component with the matching button name in LayoutTabs. 
        /// </summary>
        /// <param name="buttonName">Name of the Button.</param>
        /// <returns>Button object with the matching name; otherwise, return null.</returns>
        public Button FindButtonByname(string buttonName)
        {
            // Find key from top form.
            foreach (LayoutTab tab in LayoutTabs)
            {
                foreach (var button in tab.Buttons)
                {
                    if (button.Name.Equals(buttonName))
                    {
                        return button;
                    }
                }
                foreach (var grp in tab.Groups)
                {
                    foreach (var button in grp.Buttons)
                    {
                        if (button.Name.Equals(buttonName))
                        {
                            return button;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Find the component with the matching group name in LayoutTabs. 
        /// </summary>
        /// <param name="groupName">Group name of Group.</param>
        /// <returns>Group object with the matching group name; otherwise, return null.</returns>
        public Group FindGroupByname(string groupName)
        {
            // Find key from top form.
            foreach (LayoutTab tab in LayoutTabs)
            {
                foreach (var grp in tab.Groups)
                {
                    if (grp.Name.Equals(groupName))
                    {
                        return grp;
                    }
                }
            }
            return null;
        }
    }
}
