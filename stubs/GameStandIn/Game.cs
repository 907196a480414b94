// Stand-in for the game's own classes (global namespace, as the plug-ins use them): the members
// the plug-ins call and the plain game rules their jobs rest on. Not the game: no rendering, no AI
// beyond what is written here. Methods the plug-ins patch are kept from inlining.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class SyncDiskPreset : ScriptableObject
{
    /// <summary>
    /// This stub has only eight effects, while the game's own Effect and UpgradeEffect enums have
    /// many more, so the numeric values of these members need not match the game's.
    /// </summary>
    public enum Effect { none, MoneyForBlueprints, MoneyForAddresses, MoneyForPasscodes, increaseInventory, reduceDrain, throwingPower, fasterLockpicking }
    public enum UpgradeEffect { none, MoneyForBlueprints, MoneyForAddresses, MoneyForPasscodes, increaseInventory, reduceDrain, throwingPower, fasterLockpicking }
    public enum Rarity { common, medium, rare, veryRare }
    public enum Manufacturer { none, Starch, Kensington, BlackMarket }

    public int price;
    public Rarity rarity;
    public Manufacturer manufacturer;
    public bool disabled;
    public Effect mainEffect1, mainEffect2, mainEffect3, sideEffect;
    public float mainEffect1Value, mainEffect2Value, mainEffect3Value, sideEffectValue;
    public string mainEffect1Name, mainEffect2Name, mainEffect3Name, sideEffectName;
    public string mainEffect1Description, mainEffect2Description, mainEffect3Description, sideEffectDescription;
    public List<UpgradeEffect> option1UpgradeEffects = new(), option2UpgradeEffects = new(), option3UpgradeEffects = new();
    public List<float> option1UpgradeValues = new(), option2UpgradeValues = new(), option3UpgradeValues = new();
    public List<string> option1UpgradeNameReferences = new(), option2UpgradeNameReferences = new(), option3UpgradeNameReferences = new();
}

public class MenuPreset : ScriptableObject
{
    public List<SyncDiskPreset> syncDisks = new();
}

public class RetailItemPreset : ScriptableObject
{
    public float nourishment, hydration, alertness, energy;
}

public class AIActionPreset : ScriptableObject { }
public class AIGoalPreset : ScriptableObject { }
public class FactPreset : ScriptableObject { }

public class AudioEvent : ScriptableObject
{
    public float hearingRange = 10f;
}

public class DialogPreset : ScriptableObject
{
    public string msgID = Guid.NewGuid().ToString();
    public int ranking;
}

/// <summary>Holds the game's disk list; Start loads the disks the library registered.</summary>
public class Toolbox : MonoBehaviour
{
    public static Toolbox Instance;
    public List<SyncDiskPreset> allSyncDisks = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        Instance = this;
        // SOD.Common is a mod library that the game itself never calls. In this stub,
        // Toolbox.Start loads the library's registered disks directly.
        SOD.Common.Helpers.SyncDisks.LoadRegistered(this);
    }
}

public class GameplayControls : MonoBehaviour
{
    public static GameplayControls Instance;
    public float securityResetTime = 2f;
    public float dragForceAmount = 10f;
    public float playerKOPunchForce = 5f;
    public int defaultInventorySlots = 4;
}

public class SessionData : MonoBehaviour
{
    public static SessionData Instance;
    public float gameTime;
}

public class GameplayController : MonoBehaviour
{
    public static GameplayController Instance;
    public int money;
    public List<Fact> factList = new();
    public List<string> acquiredPasscodes = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddMoney(int amount, bool displayMessage, string reason) => money += amount;
}

public class Fact : Il2CppObjectBase
{
    public bool isFound;
    public FactPreset preset;
}

public class NewRoom : Il2CppObjectBase
{
    public int explorationLevel;
}

public class CityData : MonoBehaviour
{
    public static CityData Instance;
    public string cityName = "";
    public string seed = "";
    public string gameInstanceID = "";
    public List<NewRoom> roomDirectory = new();
    public List<Interactable> interactableDirectory = new();
    public List<Citizen> citizenDirectory = new();

    public string GetCurrentGameInstanceID() => gameInstanceID;
}

public class InteriorCreator : MonoBehaviour
{
    public static InteriorCreator Instance;
    /// <summary>The city load: the stand-in has no interiors to build, and draws its loot from Toolbox.allSyncDisks as the game does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartLoading() { }
}

public class CitizenBehaviour : MonoBehaviour
{
    public static CitizenBehaviour Instance;

    /// <summary>The game's periodic world check; the stand-in game has nothing of its own to check.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GameWorldCheck() { }
}

public class NewBuilding : MonoBehaviour
{
    public enum AlarmTargetMode { None, Everyone, IllegalOnly }
    public AlarmTargetMode targetMode;
    public float targetModeSetAt;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTargetMode(AlarmTargetMode newMode, bool setResetTimer = true)
    {
        targetMode = newMode;
        targetModeSetAt = SessionData.Instance?.gameTime ?? 0f;
    }
}

public class NewAddress : MonoBehaviour
{
    public NewBuilding building;
    public NewBuilding.AlarmTargetMode targetMode;
    public float targetModeSetAt;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTargetMode(NewBuilding.AlarmTargetMode newMode, bool setResetTimer = true)
    {
        targetMode = newMode;
        targetModeSetAt = SessionData.Instance?.gameTime ?? 0f;
    }
}

public class NewNode : Il2CppObjectBase { }
public class SideJob : Il2CppObjectBase { }

public class Company : Il2CppObjectBase
{
    public NewAddress address;
}

public class Occupation : Il2CppObjectBase
{
    public Company employer;
}

public class Descriptors : Il2CppObjectBase
{
    public enum FacialFeature { none, Beard, Moustache, Glasses, Scar, Piercing }
    public enum BuildType { average, skinny, overweight, muscular }
    public enum HeightCategory { veryShort, @short, average, tall, veryTall }
    public enum EyeColour { blue, brown, green, grey }
    public enum HairStyle { bald, shortHair, longHair }
    public enum HairColour { black, brown, blonde, red, grey }

    public class FacialFeaturesSetting : Il2CppObjectBase
    {
        public FacialFeature feature;
    }

    public BuildType build;
    public HeightCategory heightCategory;
    public EyeColour eyeColour;
    public HairStyle hairType;
    public HairColour hairColourCategory;
    public List<FacialFeaturesSetting> facialFeatures = new();
}

public class Acquaintance : Il2CppObjectBase
{
    public Human from, with;
    public float known;

    public Human GetOther(Human one) => one == from ? with : from;
}

public class Evidence : Il2CppObjectBase
{
    public enum DataKey
    {
        name, photo, firstName, surName, fullName, descriptors, bodyType, voice, expression, accessory,
        clothing, features, eyes, hair, gender, home, business, sleep, routine, residence, dayLocations,
        findLocations, recentSightings,
    }

    public string evID = Guid.NewGuid().ToString();
    /// <summary>The keys the player has tied together on this card.</summary>
    public System.Collections.Generic.List<System.Collections.Generic.HashSet<DataKey>> ties = new();

    public void MergeKeys(params DataKey[] keys) => ties.Add(new(keys));

    /// <summary>The given keys and every key tied to one of them.</summary>
    public List<DataKey> GetTiedKeys(List<DataKey> keys)
    {
        var all = new System.Collections.Generic.HashSet<DataKey>(keys);
        foreach (var tie in ties)
            if (tie.Overlaps(all)) all.UnionWith(tie);
        return new List<DataKey>(all.OrderBy(k => k));
    }
}

public class EvidenceCitizen : Evidence { }

public class Case : Il2CppObjectBase
{
    public class CaseElement : Il2CppObjectBase
    {
        public string id;
        public Vector2 v;
        public List<Evidence.DataKey> dk = new();
    }

    public string name = "";
    public List<CaseElement> caseElements = new();
}

public class CasePanelController : MonoBehaviour
{
    public static CasePanelController Instance;
    public List<Case> activeCases = new();
    public Case activeCase;

    public void PinToCasePanel(Case caseCheck, Evidence evidence, Evidence.DataKey dataKey, bool forceAdd, Vector2 position, bool select)
    {
        var element = new Case.CaseElement { id = evidence.evID, v = position };
        element.dk.Add(dataKey);
        caseCheck.caseElements.Add(element);
    }
}

public class Actor : MonoBehaviour
{
    public bool isPlayer;
    public NewAIController ai;
}

public class Human : Actor
{
    public class InteractionDialogInstance : Il2CppObjectBase { }
    public enum Gender { male, female, nonBinary }

    public int humanID;
    public string firstName = "", surName = "";
    public Gender gender;
    public bool isDead, isEnforcer;
    public Descriptors descriptors = new();
    public Occupation job;
    public NewAddress home;
    public Human partner;
    public List<Acquaintance> acquaintances = new();
    public EvidenceCitizen evidenceEntry = new();
    public SpeechController speechController;
    public Interactable interactable;
    /// <summary>The people whose sightings this one has told of.</summary>
    public System.Collections.Generic.List<Human> revealedSightings = new();

    internal override void Awake()
    {
        speechController = gameObject.AddComponent<SpeechController>();
        speechController.actor = this;
    }

    public string GetFirstName() => firstName;
    public string GetSurName() => surName;
    public string GetCitizenName() => (firstName + " " + surName).Trim();

    public bool FindAcquaintanceExists(Human other, out Acquaintance acq)
    {
        acq = acquaintances.FirstOrDefault(a => a.GetOther(this) == other);
        return acq != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RevealSighting(Human prospectCitizen, bool speak, bool ignoreTime, SpeechController speech, bool addToCase)
    {
        revealedSightings.Add(prospectCitizen);
        if (speak) speechController.Speak("sighting:" + prospectCitizen.humanID, false, false, this, null, null);
    }
}

public class Citizen : Human
{
    public float currentHealth = 1f;

    /// <summary>Takes the damage; at no health the citizen is knocked out and ragdolled along the hit.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RecieveDamage(float amount, Actor fromWho, Vector3 damageDirection, float ragdollForceMP = 1f)
    {
        currentHealth -= amount;
        if (currentHealth <= 0f && ai != null && !ai.ko) ai.SetKO(true, damageDirection, ragdollForceMP);
    }
}

public class FirstPersonController : MonoBehaviour
{
    public float m_WalkSpeed = 2f, m_RunSpeed = 4f;
    public float speed => m_WalkSpeed;
}

public class Player : Human
{
    public static Player Instance;
    public FirstPersonController fps;
    public bool isCrouched;
    public float crouchedTransition;
    public float desiredWalkSpeed = 2f, desiredRunSpeed = 4f;

    /// <summary>While dragging, each frame the player writes its locomotion speeds, slowed by the load.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        var drag = InteractionController.Instance?.currentlyDragging;
        if (fps == null || drag == null || !drag.dragIsActive) return;
        fps.m_WalkSpeed = desiredWalkSpeed * 0.5f;
        fps.m_RunSpeed = desiredRunSpeed * 0.5f;
    }
}

public class NewAIGoal : Il2CppObjectBase
{
    public AIGoalPreset preset;
}

public class NewAIAction : Il2CppObjectBase
{
    public AIActionPreset preset;
    public NewAIGoal goal;
}

public class NewAIController : MonoBehaviour
{
    public Human human;
    public bool ko, isRagdoll;
    public Actor persuitTarget;
    public NewAIAction currentAction;

    /// <summary>A knock-out ragdolls the body and gives its parts the impact.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetKO(bool val, Vector3 impactDirection, float forceMultiplier)
    {
        ko = isRagdoll = val;
        foreach (var rb in human.GetComponentsInChildren<Rigidbody>())
        {
            rb.isKinematic = !val;
            if (val) rb.AddForce(impactDirection * forceMultiplier, ForceMode.Impulse);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public NewAIAction CreateNewAction(NewAIGoal newGoal, AIActionPreset newPreset) =>
        currentAction = new NewAIAction { preset = newPreset, goal = newGoal };
}

public class SpeechController : MonoBehaviour
{
    public Actor actor;
    /// <summary>What was said, in order: dds message ids and spoken text.</summary>
    public System.Collections.Generic.List<string> said = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Speak(string ddsMessage, bool shouting, bool interupt, Human speakAbout, SideJob jobRef, Human.InteractionDialogInstance dialog) =>
        said.Add(ddsMessage);
}

public class InteractablePreset : ScriptableObject
{
    public enum InteractionKey { none, Primary, Secondary, Alternative, Jump }

    public class InteractionAction : Il2CppObjectBase
    {
        public string interactionName = "";
        public AIActionPreset action;
        public bool useDefaultKeySetting = true;
        public InteractionKey keyOverride;
        public InteractionKey defaultKey = InteractionKey.Primary;
        public string onlyActiveIf;
        public List<string> effectSwitchStates = new();
        public bool availableWhileLockedIn, availableWhileIllegal, availableWhileWitnessesToIllegal;
        public int specialCase;

        public InteractionKey GetInteractionKey() => useDefaultKeySetting ? defaultKey : keyOverride;
    }

    public List<InteractionAction> actions = new();
    public List<InteractionAction> GetActions(int lockedInState) => actions;
}

public class Interactable : Il2CppObjectBase
{
    public class InteractableCurrentAction : Il2CppObjectBase
    {
        public InteractablePreset.InteractionAction currentAction;
        public bool display, enabled;
    }

    public int id;
    public InteractablePreset preset;
    public Actor isActor;
    public Dictionary<InteractablePreset.InteractionKey, InteractableCurrentAction> currentActions = new();
    public System.Collections.Generic.List<string> performed = new();

    /// <summary>Offers each of the preset's actions on its key; a body is offered for dragging once dead.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCurrentActions()
    {
        currentActions.Clear();
        foreach (var a in preset?.actions ?? new List<InteractablePreset.InteractionAction>())
            if (!currentActions.ContainsKey(a.GetInteractionKey()) && (a.interactionName != "Drag" || isActor is Human { isDead: true }))
                currentActions.Add(a.GetInteractionKey(), new InteractableCurrentAction { currentAction = a, display = true, enabled = true });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnInteraction(InteractablePreset.InteractionAction action, Actor who, bool allowDelay, float additionalDelay) =>
        performed.Add(action.interactionName);
}

/// <summary>A body part held by the player while dragging.</summary>
public class RigidbodyDragObject : Il2CppObjectBase
{
    public bool dragIsActive;
    public NewAIController ai;
    public Rigidbody targetRigidbody;

    public void CancelDrag()
    {
        dragIsActive = false;
        if (InteractionController.Instance?.currentlyDragging == this) InteractionController.Instance.currentlyDragging = null;
    }
}

public class InteractionController : MonoBehaviour
{
    public static InteractionController Instance;
    public RigidbodyDragObject currentlyDragging;
    public Interactable talkingTo;
}

/// <summary>The game's input: actions by name, and which were pressed this frame.</summary>
public class InputController : MonoBehaviour
{
    public static InputController Instance;
    public System.Collections.Generic.List<string> actionNames = new() { "Primary", "Secondary", "Alternative", "Jump", "Crouch" };
    private readonly System.Collections.Generic.Dictionary<int, int> pressedOn = new();

    public int GetActionId(string actionName) => actionNames.IndexOf(actionName);
    public bool GetButtonDown(int actionId) => pressedOn.TryGetValue(actionId, out int frame) && frame == Time.frameCount;
    /// <summary>Presses the action in the next frame.</summary>
    public void Press(string actionName) => pressedOn[GetActionId(actionName)] = Time.frameCount + 1;
}

public class UpgradesController : MonoBehaviour
{
    public enum SyncDiskState { notInstalled, installed }

    public class Upgrades : Il2CppObjectBase
    {
        public SyncDiskPreset preset;
        public SyncDiskState state;
        public int level;
        /// <summary>The main effect chosen at install, 1-3.</summary>
        public int option = 1;
    }

    public static UpgradesController Instance;
    public List<Upgrades> upgrades = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Upgrades InstallSyncDisk(SyncDiskPreset preset, int option)
    {
        var u = new Upgrades { preset = preset, state = SyncDiskState.installed, level = 0, option = option };
        upgrades.Add(u);
        UpgradeEffectController.Instance.OnSyncDiskChange();
        return u;
    }

    public void UpgradeSyncDisk(Upgrades upgrade)
    {
        upgrade.level++;
        UpgradeEffectController.Instance.OnSyncDiskChange();
    }

    public void UninstallSyncDisk(Upgrades upgrade)
    {
        upgrades.Remove(upgrade);
        UpgradeEffectController.Instance.OnSyncDiskChange();
    }
}

public class UpgradeEffectController : MonoBehaviour
{
    public static UpgradeEffectController Instance;
    private readonly System.Collections.Generic.Dictionary<SyncDiskPreset.Effect, float> sums = new();

    public float GetUpgradeEffect(SyncDiskPreset.Effect effect) => sums.TryGetValue(effect, out float v) ? v : 0f;

    /// <summary>Sums every installed disk's chosen main effect, side effect and the upgrades up to
    /// its level (an upgrade adds to the effect of its own name), then sets the inventory size.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSyncDiskChange()
    {
        sums.Clear();
        void Add(SyncDiskPreset.Effect e, float v) { if (e != SyncDiskPreset.Effect.none) sums[e] = GetUpgradeEffect(e) + v; }
        foreach (var u in UpgradesController.Instance.upgrades)
        {
            if (u.state != UpgradesController.SyncDiskState.installed) continue;
            var p = u.preset;
            var (main, value, ups, vals) = u.option switch
            {
                2 => (p.mainEffect2, p.mainEffect2Value, p.option2UpgradeEffects, p.option2UpgradeValues),
                3 => (p.mainEffect3, p.mainEffect3Value, p.option3UpgradeEffects, p.option3UpgradeValues),
                _ => (p.mainEffect1, p.mainEffect1Value, p.option1UpgradeEffects, p.option1UpgradeValues),
            };
            Add(main, value);
            Add(p.sideEffect, p.sideEffectValue);
            for (int i = 0; i < u.level && i < ups.Count && i < vals.Count; i++)
                if (Enum.TryParse(ups[i].ToString(), out SyncDiskPreset.Effect e)) Add(e, vals[i]);
        }
        int slots = (GameplayControls.Instance?.defaultInventorySlots ?? 4) + Mathf.RoundToInt(GetUpgradeEffect(SyncDiskPreset.Effect.increaseInventory));
        FirstPersonItemController.Instance?.SetSlotSize(slots);
    }
}

public class InventorySquareController : MonoBehaviour
{
    public FirstPersonItemController.InventorySlot slot;
    /// <summary>Redraws the square; the stand-in draws nothing.</summary>
    public void OnUpdateContent() { }
}

public class FirstPersonItemController : MonoBehaviour
{
    public class InventorySlot : Il2CppObjectBase
    {
        public enum StaticSlot { Normal, Watch, Fists, Coin }
        public StaticSlot isStatic;
        public int interactableID = -1;
        public int index;
        public InventorySquareController spawnedSegment;
    }

    public static FirstPersonItemController Instance;
    public List<InventorySlot> slots = new();
    /// <summary>Items that were dropped out of emptied slots.</summary>
    public System.Collections.Generic.List<int> dropped = new();

    /// <summary>Brings the normal slots to newSize: empty ones added at the end, the last ones removed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSlotSize(int newSize)
    {
        int normal = slots.Count(s => s.isStatic == InventorySlot.StaticSlot.Normal);
        for (; normal < newSize; normal++)
        {
            var s = new InventorySlot { index = slots.Count };
            slots.Add(s);
            s.spawnedSegment = BioScreenController.Instance?.SpawnSlotObject(s);
        }
        for (int i = slots.Count - 1; i >= 0 && normal > newSize; i--)
        {
            var s = slots[i];
            if (s.isStatic != InventorySlot.StaticSlot.Normal) continue;
            if (s.interactableID >= 0) EmptySlot(s, false, false, true, true);
            if (s.spawnedSegment != null) UnityEngine.Object.Destroy(s.spawnedSegment.gameObject);
            slots.RemoveAt(i);
            normal--;
        }
    }

    public void EmptySlot(InventorySlot slot, bool throwItem, bool destroyItem, bool playSound, bool dropItem)
    {
        if (slot.interactableID >= 0 && dropItem) dropped.Add(slot.interactableID);
        slot.interactableID = -1;
    }
}

public class BioScreenController : MonoBehaviour
{
    public static BioScreenController Instance;
    public RectTransform itemsParentRect;

    public InventorySquareController SpawnSlotObject(FirstPersonItemController.InventorySlot slot)
    {
        var square = new GameObject("InventorySquare").AddComponent<InventorySquareController>();
        square.slot = slot;
        square.transform.SetParent(itemsParentRect);
        slot.spawnedSegment = square;
        return square;
    }
}

public class StatusController : MonoBehaviour
{
    public class StatusCount : Il2CppObjectBase
    {
        public int finePerCount = 100;
        public int count = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPenaltyAmount() => finePerCount * count;
    }
}

public class AudioController : MonoBehaviour
{
    public static AudioController Instance;
    /// <summary>Who heard the last footstep.</summary>
    public System.Collections.Generic.List<Human> heardBy = new();

    /// <summary>A footstep is heard by every citizen within the event's hearing range.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayWorldFootstep(AudioEvent eventPreset, Actor actor, bool rightFoot = false)
    {
        heardBy.Clear();
        foreach (var c in CityData.Instance?.citizenDirectory ?? new List<Citizen>())
            if (c != actor && Vector3.Distance(c.transform.position, actor.transform.position) <= eventPreset.hearingRange)
                heardBy.Add(c);
    }
}

public class EvidenceWitness : Il2CppObjectBase
{
    public class DialogOption : Il2CppObjectBase
    {
        public DialogPreset preset;
    }
}

/// <summary>Offers dialog options to the player; the library's registered options are asked here.</summary>
public class DialogController : MonoBehaviour
{
    public enum ForceSuccess { none, success, fail }
    public static DialogController Instance;

    /// <summary>The registered options that the logic shows for this citizen.</summary>
    public System.Collections.Generic.List<DialogPreset> GetOptions(Citizen saysTo) =>
        SOD.Common.Helpers.Dialogs.Registered
            .Where(d => d.Logic == null || d.Logic.IsDialogShown(d.Preset, saysTo, null))
            .OrderByDescending(d => d.Preset.ranking).Select(d => d.Preset).ToList();

    /// <summary>The player picks an option.</summary>
    public void ExecuteDialog(DialogPreset preset, Citizen saysTo)
    {
        var d = SOD.Common.Helpers.Dialogs.Registered.First(r => r.Preset == preset);
        var option = new EvidenceWitness.DialogOption { preset = preset };
        var force = d.Logic?.ShouldDialogSucceedOverride(this, option, saysTo, null, Player.Instance) ?? ForceSuccess.none;
        d.Logic?.OnDialogExecute(this, saysTo, saysTo.interactable, null, Player.Instance, force != ForceSuccess.fail, null, null);
    }
}

/// <summary>The "Do you know this person?" photo button: the witness talked to looks at the card.</summary>
public class PhotoSelectButtonController : MonoBehaviour
{
    public const string NotEnoughInfo = "a6815309-f9d4-40b0-8a1e-3ec3550c64a2";
    public const string Recognised = "recognised";

    public Human citizen;
    public Case.CaseElement element;

    /// <summary>A witness who knows the person and is shown the photo tells of a sighting;
    /// otherwise the card gives too little to go on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLeftClick()
    {
        var witness = InteractionController.Instance?.talkingTo?.isActor?.TryCast<Human>();
        if (witness == null || citizen == null) return;
        var shown = element != null ? citizen.evidenceEntry.GetTiedKeys(element.dk) : new List<Evidence.DataKey>();
        if (shown.Contains(Evidence.DataKey.photo) && witness.FindAcquaintanceExists(citizen, out _))
        {
            witness.speechController.Speak(Recognised, false, false, citizen, null, null);
            witness.RevealSighting(citizen, false, false, witness.speechController, true);
        }
        else witness.speechController.Speak(NotEnoughInfo, false, false, citizen, null, null);
    }
}
