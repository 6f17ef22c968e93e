/*
 * An empty Unity component that holds no data and runs no code.
 */
using UnityEngine;

public class InGameIconGeneratorHide : MonoBehaviour
{
}
