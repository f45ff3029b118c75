using UnityEngine;

public class StandaloneBookLightEffect : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {

    }

}
