// Stand-in for SaveGameManager (whydoidoit's Unity Serializer): the scene component that marks the object holding a level's save machinery (the game keeps it when it clears a level).
using UnityEngine;

public class SaveGameManager : MonoBehaviour
{
}
