using System;
using System.IO;
using UnityEngine;

public class DebugSavegamesPopupController : PopupController
{

    public GameObject slotButtonsRoot;
    
	void Awake()
	{
	    base.Awake();
        
        int ind = 0;
        foreach (string path in DebugSaveGames())
        {
            string childName = string.Format("Button{0:D2}", ind);
            Transform child = slotButtonsRoot.transform.FindChild(childName);
            if (child == null) break;

            child.gameObject.SetActive(true);
            child.FindChild("Label").GetComponent<UILabel>().text = Path.GetFileNameWithoutExtension(path);
            
            var listener = UIEventListener.Get(child.gameObject);
            string copy = string.Copy(path);
            listener.onClick = (sender) => {
                this.Dismiss(PopupController.StandardButton.Yes, copy);
            };

            ind += 1;
        }
	}

    /// <summary>
    /// @return - array of full filenames with .json extension
    /// </summary>
    string[] DebugSaveGames()
    {
        string dir = LWApplication.GetDebugSavegamesDir();
        if (Directory.Exists(dir))
        {
            //return all .json file in that directory, but descending, because we want the last savegame to be the first.
            string[] fileEntries = Directory.GetFiles(dir, "*.json");
            Array.Sort(fileEntries, StringComparer.Ordinal);
            Array.Reverse(fileEntries);
            return fileEntries;
        }
        else
        {
            return new string[0];
        }
    }
}
