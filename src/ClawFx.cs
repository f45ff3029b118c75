/*
 * Places a claw effect at the player's body, turns it to face the current camera, then rolls it
 * about its local z axis by the given direction.
 */
using UnityEngine;

public class ClawFx : MonoBehaviour {
    void Start(){
    }

    public void Show(int clawDir){
        transform.localRotation = Quaternion.identity;
        transform.position = LWArenaManager.combatManager.GetPlayer().bodyTransform.position;
        transform.LookAt(LWArenaManager.cameraManager.CurrentCamera.transform);

        float rot;
        // Directions 0, 1 and 2 map to -135, 45 and 135 degrees of roll; any other value leaves
        // the roll at zero.
        switch(clawDir) {
        case 0:
        	rot = -135;
        	break;
        case 1:
        	rot = 45;
        	break;
        case 2:
        	rot = 135;
        	break;
        default:
        	rot = 0;
        	break;
        }

        Vector3 euls = transform.localRotation.eulerAngles;
        euls.z = rot;
        transform.localRotation = Quaternion.Euler(euls);

    }

}
