namespace Torritix.Services.SupportAssist.PolicyManager.Policies
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class PoliciesPolicy
    {

        private string clientTypeField;

        private string eventSourceTypeField;

        private string trapIdField;

        private string eventIdField;

        private string severityField;

        private string descriptionField;

        private EAutoCaseType autoCaseField;

        private bool autoCaseFieldSpecified;

        private string alertThresholdField;

        private string deltaSeverityField;

        private string entitlementField;

        private string resolutionTypeField;

        private string resolutionDescriptionField;

        private string commodityTypeField;

        private string selfHelpDescriptionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ClientType
        {
            get
            {
                return this.clientTypeField;
            }
            set
            {
                this.clientTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EventSourceType
        {
            get
            {
                return this.eventSourceTypeField;
            }
            set
            {
                this.eventSourceTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TrapId
        {
            get
            {
                return this.trapIdField;
            }
            set
            {
                this.trapIdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EventId
        {
            get
            {
                return this.eventIdField;
            }
            set
            {
                this.eventIdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Severity
        {
            get
            {
                return this.severityField;
            }
            set
            {
                this.severityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EAutoCaseType AutoCase
        {
            get
            {
                return this.autoCaseField;
            }
            set
            {
                this.autoCaseField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoCaseSpecified
        {
            get
            {
                return this.autoCaseFieldSpecified;
            }
            set
            {
                this.autoCaseFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AlertThreshold
        {
            get
            {
                return this.alertThresholdField;
            }
            set
            {
                this.alertThresholdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DeltaSeverity
        {
            get
            {
                return this.deltaSeverityField;
            }
            set
            {
                this.deltaSeverityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Entitlement
        {
            get
            {
                return this.entitlementField;
            }
            set
            {
                this.entitlementField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ResolutionType
        {
            get
            {
                return this.resolutionTypeField;
            }
            set
            {
                this.resolutionTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ResolutionDescription
        {
            get
            {
                return this.resolutionDescriptionField;
            }
            set
            {
                this.resolutionDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CommodityType
        {
            get
            {
                return this.commodityTypeField;
            }
            set
            {
                this.commodityTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SelfHelpDescription
        {
            get
            {
                return this.selfHelpDescriptionField;
            }
            set
            {
                this.selfHelpDescriptionField = value;
            }
        }
    }
}
