/*
 * Stores a string id per component and a static map from id to component shared by all instances;
 * it also runs in edit mode.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UniqueId : MonoBehaviour
{
  public string uniqueId;
  private static Dictionary<string, UniqueId> allGuids = new Dictionary<string, UniqueId>();
}
