using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

namespace CharacterCreationStringsSchema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class Step
    {
        private string undecidedTextField;

        private ChoiceList choicesField;

        public Step()
        {
        }

        public Choice GetChoice(ChoiceValues val)
        {
            Choice result = null;
            foreach (var choice in choicesField.choice)
            {
                if (choice.type == val)
                {
                    result = choice;
                    break;
                }
            }

            return result;
        }

        public string undecidedText
        {
            get
            {
                return this.undecidedTextField;
            }
            set
            {
                this.undecidedTextField = value;
            }
        }

        public ChoiceList choices
        {
            get
            {
                return this.choicesField;
            }
            set
            {
                this.choicesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class Choice
    {
        private string titleField;

        private string descriptionField;

        private string decidedTextField;

        private ChoiceValues typeField;

        public Choice()
        {
        }

        public static StorySchema.Icon ToStorySchemaIcon(ChoiceValues val)
        {
            return (StorySchema.Icon) Enum.Parse(typeof (StorySchema.Icon), val.ToString());
        }
        
        public static ChoiceValues ToChoiceValue(StorySchema.Icon i)
        {
            return (ChoiceValues) Enum.Parse(typeof (ChoiceValues), i.ToString());
        }
         
        public string title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        public string description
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

        public string decidedText
        {
            get
            {
                return this.decidedTextField;
            }
            set
            {
                this.decidedTextField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChoiceValues type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("characterCreationStrings", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    public class CharacterCreationStrings
    {

        private Step[] stepField;

        public CharacterCreationStrings()
        {
        }

        [System.Xml.Serialization.XmlElementAttribute("step")]
        public Step[] step
        {
            get
            {
                return this.stepField;
            }
            set
            {
                this.stepField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class ChoiceList
    {
        private Choice[] choiceField;

        public ChoiceList()
        {
        }

        [System.Xml.Serialization.XmlElementAttribute("choice")]
        public Choice[] choice
        {
            get
            {
                return this.choiceField;
            }
            set
            {
                this.choiceField = value;
            }
        }
    }
}
