/*
 * Empty component with no fields or methods, so it adds no behavior.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public class BookToEnvironmentLoader : MonoBehaviour
{
}
