namespace StorySchema {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Text.RegularExpressions;
    using System.Text;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("story", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    public class Story {
        
        private string imageGroupField;
        
        private string mapNameField;
        
        private TitlePage titlepageField;
        
        private Effect[] effectsField;
        
        private MapDestination[] destinationField;
        
        private Node[] nodeField;

        [XmlIgnore]
        public string storyId;

        [XmlIgnore]
        public Dictionary<string, Node> nodeMap;

        public string scripts;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string imageGroup {
            get {
                return this.imageGroupField;
            }
            set {
                this.imageGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string mapName {
            get {
                return this.mapNameField;
            }
            set {
                this.mapNameField = value;
            }
        }
        
        /// <remarks/>
        public TitlePage titlepage {
            get {
                return this.titlepageField;
            }
            set {
                this.titlepageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("destination")]
        public MapDestination[] destination {
            get {
                return this.destinationField;
            }
            set {
                this.destinationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("node")]
        public Node[] node {
            get {
                return this.nodeField;
            }
            set {
                this.nodeField = value;
            }
        }

        public void CreateIndex()
        {
            if (nodeMap == null)
            {
                nodeMap = new Dictionary<string, Node>(node.Length);
                foreach(Node n in node)
                {
                    nodeMap.Add(n.id, n);
                }
            }
        }

        public void AddToIndex(Story story)
        {
            foreach(Node n in story.node)
            {
                nodeMap.Add(n.id, n);
            }
        }

        public string GetOwnerNode(Outcome o)
        {
            if (o == null)
            {
                return null;
            }

            foreach(Node n in nodeField)
            {
                if (n.Item == o)
                {
                    return n.id;
                }
            }
            return null;
        }

        public void ClearParagraphs()
        {
            foreach(Node n in nodeMap.Values)
            {
                n.ClearParagraphs();
            }
        }

        public static Icon GetMinigameAction (MinigameType type)
        {
            switch (type)
            {
                case MinigameType.Lockpicking:
                    return Icon.GameLockpicking;
                case MinigameType.ShiantiCube:
                    return Icon.GameShiantiCube;
                default:
                    throw new System.Exception(string.Format("Unsupported minigame type: {0}", type.ToString()));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeBranch))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeCombat))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeEnd))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeFollow))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeLoot))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeMinigame))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OutcomeMap))]
    public abstract class Outcome {
        public enum Kind
        {
            Branch = 0,
            Follow,
            WorldMap,
            Combat,
            End,
            Loot,
            Minigame,
        }

        public abstract Kind kind { get; }

        public virtual bool IsButtonOutcome()
        {
            return true;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeFollow : Outcome {
        
        private Effect[] effectsField;

        public override Kind kind
        {
            get { return Kind.Follow; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }

        public override bool IsButtonOutcome()
        {
            return false;
        }

        public override string ToString()
        {
            return string.Format("[follow: effect='{0}']", effects);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeMinigame : Outcome {

        private Effect[] effectsField;
        
        private MinigameSession sessionField;

        public override Kind kind
        {
            get { return Kind.Minigame; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }

        /// <remarks/>
        public MinigameSession session {
            get {
                return this.sessionField;
            }
            set {
                this.sessionField = value;
            }
        }

        public override string ToString()
        {
            return string.Format("[minigame: type='{0}', descriptor='{1}']", session.type, session.descriptor);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeEnd : Outcome {
        
        private Effect[] effectsField;
        
        private EndScope scopeField;
        
        private string nextStoryField;
        
        public OutcomeEnd() {
            this.scopeField = EndScope.Story;
        }

        public override Kind kind
        {
            get { return Kind.End; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(EndScope.Story)]
        public EndScope scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string nextStory {
            get {
                return this.nextStoryField;
            }
            set {
                this.nextStoryField = value;
            }
        }

        public override bool IsButtonOutcome()
        {
            return (scope != EndScope.Story);
        }

        public override string ToString()
        {
            return string.Format("[end: effect='{0}']", effects);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeCombat : Outcome {

        private CombatSessionAlternative[] alternativesField;
        
        private CombatSessionModifier[] modifiersField;
        
        private Effect[] effectsField;
        
        private string sessionField;
        
        private CombatSessionInitiative initiativeField;
        
        public OutcomeCombat() {
            this.initiativeField = CombatSessionInitiative.LoneWolfCalm;
        }

        public override Kind kind
        {
            get { return Kind.Combat; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("alternative", IsNullable=false)]
        public CombatSessionAlternative[] alternatives {
            get {
                return this.alternativesField;
            }
            set {
                this.alternativesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("modifier", IsNullable=false)]
        public CombatSessionModifier[] modifiers {
            get {
                return this.modifiersField;
            }
            set {
                this.modifiersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string session {
            get {
                return this.sessionField;
            }
            set {
                this.sessionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CombatSessionInitiative.LoneWolfCalm)]
        public CombatSessionInitiative initiative {
            get {
                return this.initiativeField;
            }
            set {
                this.initiativeField = value;
            }
        }

        public override string ToString()
        {
            return string.Format("[combat]");
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeLoot : Outcome {
        
        private int moneyField;
        
        private string[] storyItemField;
        
        private LootItem[] lootItemField;
        
        private Effect[] effectsField;

        public override Kind kind
        {
            get { return Kind.Loot; }
        }

        /// <remarks/>
        public int money {
            get {
                return this.moneyField;
            }
            set {
                this.moneyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("storyItem", DataType="token")]
        public string[] storyItem {
            get {
                return this.storyItemField;
            }
            set {
                this.storyItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("lootItem")]
        public LootItem[] lootItem {
            get {
                return this.lootItemField;
            }
            set {
                this.lootItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }

        public override string ToString ()
        {
            return string.Format("[loot]");
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeBranch : Outcome {
        
        private Choice[] choiceField;

        public OutcomeBranch() {
        }

        public override Kind kind
        {
            get { return Kind.Branch; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("choice")]
        public Choice[] choice {
            get {
                return this.choiceField;
            }
            set {
                this.choiceField = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[branch]");
            foreach (Choice c in choiceField)
            {
                sb.AppendFormat("  {0}\n", c.ToString());
            }
            return sb.ToString();
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class OutcomeMap : Outcome {
        
        private Effect[] effectsField;
        
        private MapDestination[] destinationField;

        public override Kind kind
        {
            get { return Kind.WorldMap; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("destination")]
        public MapDestination[] destination {
            get {
                return this.destinationField;
            }
            set {
                this.destinationField = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[map]");
            foreach (MapDestination d in destinationField)
            {
                sb.AppendFormat("  {0}\n", d.ToString());
            }
            return sb.ToString();
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class Node {
        
        private Outcome itemField;
        
        private string idField;
        
        private Mood moodField;
        
        private string locationField;
        
        private Para[] paragraphs;

        private LocalizedTextRef localizedTextField;
        
        public Node() {
            this.moodField = Mood.Relaxed;
        }
        
        /// <remarks/>
        public Para[] para {
            get {
                if (paragraphs == null)
                {
                    List<Para> paraList = new List<Para>();
                    string image = null;
                    string[] lines = localizedTextField.GetString().Split('\n');
                    foreach (string l in lines)
                    {
                        string p = l.Trim();
                        if (p.Length > 0)
                        {
                            Match m = imageRe.Match(p);
                            if (m.Success)
                            {
                                image = m.Groups[1].Value;
                            }
                            else
                            {
                                paraList.Add(new Para(image, p));
                                image = null;
                            }
                        }
                    }
                    paragraphs = paraList.ToArray();
                }
                return paragraphs;
            }
        }

        public void ClearParagraphs()
        {
            paragraphs = null;
        }

        public LocalizedTextRef localizedText
        {
            get { return localizedTextField; }
            set { localizedTextField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("loot", typeof(OutcomeLoot))]
        [System.Xml.Serialization.XmlElementAttribute("branch", typeof(OutcomeBranch))]
        [System.Xml.Serialization.XmlElementAttribute("combat", typeof(OutcomeCombat))]
        [System.Xml.Serialization.XmlElementAttribute("minigame", typeof(OutcomeMinigame))]
        [System.Xml.Serialization.XmlElementAttribute("end", typeof(OutcomeEnd))]
        [System.Xml.Serialization.XmlElementAttribute("follow", typeof(OutcomeFollow))]
        [System.Xml.Serialization.XmlElementAttribute("map", typeof(OutcomeMap))]
        public Outcome Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(Mood.Relaxed)]
        public Mood mood {
            get {
                return this.moodField;
            }
            set {
                this.moodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        private static Regex imageRe = new Regex("{{(.+)}}");

        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[node]");
            return sb.ToString();
        }
    }
}
