/*
 * Asset holding an NPC's sprites and names, used as credits entries.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "NPCs", menuName = "NPC Info", order = 1)]
public class NPCInfo : ScriptableObject
{
	public Sprite sprite;
	
	public Sprite portrait;

	public string acronym;
	
	[TextArea]
	public string fullname;
}
