namespace Torritix.Services.SupportAssist.PolicyManager.Policies
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class AgentPolicies
    {

        private AgentPoliciesAgentPolicy[] agentPolicyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AgentPolicy", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AgentPoliciesAgentPolicy[] AgentPolicy
        {
            get
            {
                return this.agentPolicyField;
            }
            set
            {
                this.agentPolicyField = value;
            }
        }
    }
}
