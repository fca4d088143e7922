using UnityEngine;

/// <summary>
/// One arena: the match model with its spawn points, the dressing-room backdrop, and its splash.
/// </summary>
[System.Serializable]
public class MapObject
{
    public string name;
    public Sprite notiSprite;
    public GameObject mapModel;
    public GameObject platform;
    public Transform[] availableSpawnPos;
    public GameObject deathParticle;
    public Sprite skySprite;
    public Sprite bgSprite;
    public Material cloudMat;
    public Material waveMat;
}
