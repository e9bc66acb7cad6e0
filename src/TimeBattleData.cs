/*
 * Asset holding three Vector2 lists named vec2List, speed and playerMove, creatable from the
 * editor's asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TimeBattleDataSO", menuName = ("Ageless/TimeBattleDataSO"))]
public class TimeBattleData : ScriptableObject
{
    public List<Vector2> vec2List;
    public List<Vector2> speed;
    public List<Vector2> playerMove;
}
