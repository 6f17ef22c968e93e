// ReSharper disable once CheckNamespace
using UnityEngine;

public class IsBlueprint : MonoBehaviour {}
