/*
 * Holds the sound sets the game can play, each in a public SimpleAudioCollection field set in the
 * Unity inspector. AudioPlayerSystem finds these fields by reflection, using the sound event's
 * name as the field name. So each field name is the key that signals use to reach that sound.
 * Renaming a field silently sends that event name to AudioClipRepo instead.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Collections/Audio")]
[Bind(Bind.From.PrefabInstance, prefab: "audio/AudioCollection")]
public class AudioCollection : ScriptableObject
{
    /// <summary>
    /// Header and Space change only how the inspector lays out the fields. Reflection lookups
    /// ignore them.
    /// </summary>
    [Header(header: "Ambient sounds")]
    public SimpleAudioCollection WaterAmbiance;

    public SimpleAudioCollection Thunder;

    [Space(height: 10f)]
    [Header(header: "Task related sounds")]
    public SimpleAudioCollection Construct;

    public SimpleAudioCollection Deconstruct;

    public SimpleAudioCollection Till;

    public SimpleAudioCollection Plant;

    public SimpleAudioCollection Harvest;

    public SimpleAudioCollection Drop;

    public SimpleAudioCollection Load;

    public SimpleAudioCollection Unload;

    public SimpleAudioCollection MineStone;

    public SimpleAudioCollection MineWood;

    [Space(height: 10f)]
    [Header(header: "Combat sounds")]
    public SimpleAudioCollection MeleeCombat;

    [Space(height: 10f)]
    [Header(header: "Need sounds")]
    public SimpleAudioCollection Drink;

    [Space(height: 10f)]
    [Header(header: "Animal sounds")]
    public SimpleAudioCollection Cow;

    public SimpleAudioCollection Pig;

    public SimpleAudioCollection Sheep;

    public SimpleAudioCollection SeaGull;

    public SimpleAudioCollection Bird;

    public SimpleAudioCollection Crickets;

    public SimpleAudioCollection Owl;

    [Space(height: 10f)]
    [Header(header: "UI jingles")]
    public SimpleAudioCollection JingleObjectiveComplete;

    public SimpleAudioCollection JingleMessage;

    public SimpleAudioCollection JingleExpand;

    public SimpleAudioCollection JingleMapComplete;

    public SimpleAudioCollection JinglePositiveMessage;

    public SimpleAudioCollection JingleNegativeMessage;

    [Space(height: 10f)]
    [Header(header: "UI other")]
    public SimpleAudioCollection Click;

    public SimpleAudioCollection PlaceBuilding;

    public SimpleAudioCollection PlaceZone;

    public SimpleAudioCollection ClickConfirm;
}
