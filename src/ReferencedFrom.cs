/*
 * A component with no members, usable only as a marker on objects.
 */
using UnityEngine;

public class ReferencedFrom : MonoBehaviour
{
}
