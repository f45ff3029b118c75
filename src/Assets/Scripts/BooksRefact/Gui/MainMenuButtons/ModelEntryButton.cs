using UnityEngine;

/// <summary>
/// A menu entry showing the description of a model, or a locked label when no model is set.
/// </summary>
public class ModelEntryButton : MonoBehaviour
{
    private ModelsSchema.Model model;
    public ModelsSchema.Model Model
    {
        get { return model; }
        set
        {
            model = value;
            if (model != null)
            {
                label.enabled = true;
                lockedLabel.enabled = false;
                label.text = model.desc;
                label.FormatText(null, false);
            }
            else
            {
                label.enabled = false;
                lockedLabel.enabled = true;
                Destroy(GetComponent<OptionButton>());
                Destroy(GetComponent<MenuButtonArrows>());
            }
        }
    }
    
    public UniTextBox label;
    public UniTextBox lockedLabel;
}
