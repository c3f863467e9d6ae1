/*
 * Models a logical device whose attribute list is seeded with inst (default "Default"), ldName and
 * confRev. Each string property reads and writes the matching attribute through the SCL_Node
 * lookup and then raises a change notification under the property's own name.
 */
namespace SoldaNia.Model
{
    /// <summary>
    /// Logical Device
    /// </summary>
    class SCL_LDevice : SCL_Node
    {


        /// <summary>
        /// Constructor
        /// </summary>
        public SCL_LDevice()
        {

            // inst
            this.AttributeList.Add(new SCL_Attribute("inst", "Default", true, false));

            // ldname
            this.AttributeList.Add(new SCL_Attribute("ldName", "", true, false));

            // confRev
            this.AttributeList.Add(new SCL_Attribute("confRev", "", true, false));
        }

        /// <summary>
        /// inst
        /// </summary>
        public string Inst
        {
            // Reads through the base lookup, so this gives an empty string if the inst attribute
            // has been removed, for example after ClearAll.
            get { return this.GetAttributeValue("inst"); }
            set 
            {
                // The create flag is true, so a removed inst attribute is appended again at the
                // end of the list instead of the write being lost.
                this.SetAttributeValue("inst", value, true); 
                this.OnPropertyChanged("Inst"); 
            }
        }

        /// <summary>
        /// ldName
        /// </summary>
        public string LdName
        {
            get { return this.GetAttributeValue("ldName"); }
            set 
            {
                this.SetAttributeValue("ldName", value, true); 
                this.OnPropertyChanged("LdName"); 
            }
        }


        /// <summary>
        /// ConfRev
        /// </summary>
        public string ConfRev
        {
            get { return this.GetAttributeValue("confRev"); }
            set 
            {
                this.SetAttributeValue("confRev", value, true);
                this.OnPropertyChanged("ConfRev");
            }
        }
    }
}
