/*
 * Builds a unit's body and weapon models from database ammunition sources and then reacts to
 * animation events by driving weapon visibility, muzzle flashes, shell ejection, lasers,
 * particles, sounds, shadows and skill effects. The static Create path instantiates the body
 * prefab, adds an IgUnitAnimator and this component to it, fills three SkillResources slots from
 * the weapon prefabs, and binds GUI anchors. After that, most public methods are animation event
 * receivers that first ask the animator whether the event is filtered, then work on the slot
 * chosen by activeSkillIndex or on a named object under the body. Weapon show and hide requests
 * carry a change id from NextChangeID, so a stale coroutine cannot undo a newer visibility change.
 * Effects started with a duration use coroutines on this component, while skill effects are
 * reference-counted children of the unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IgUnitResources : MonoBehaviour
{
    /// <summary>
    /// Each name is matched case-insensitively against object names inside the instantiated GUI
    /// anchor prefab, and the enum order is the index into the anchors array.
    /// </summary>
    public enum Anchor { Actions, State, Interceptors, Balloon, Camera, Loot, UnitInfo, Armor };

    /// <summary>
    /// Assigned only by the IgUnit overload of Create, after the component is built, so it stays
    /// null for resources made through the string overload; many event handlers return early when
    /// it is null.
    /// </summary>
    private IgUnit unit;
    /// <summary>
    /// Yields the unit's object name, or an empty string while no unit is attached.
    /// </summary>
    private string unitName { get { return unit != null ? unit.name : string.Empty; } }
    /// <summary>
    /// Kept so that shadow creation can look up the stat's blob shadow prefab later.
    /// </summary>
    private string unitStatId;
    private IgUnitAnimator animator;
    /// <summary>
    /// Sized from the enum's value count, one slot per Anchor; a slot stays null if no matching
    /// object exists in the GUI anchor prefab.
    /// </summary>
    private GameObject[] anchors = new GameObject[System.Enum.GetValues(typeof(Anchor)).Length];

    public GameObject bodyResources;
    public Renderer bodyRenderer;

    /// <summary>
    /// One per skill slot, indexed by the integer value of IgSkill.Type; a null skillModels array
    /// means the slot has no weapon and several methods fall back to the primary slot.
    /// </summary>
    public struct SkillResources
    {
        public GameObject[] skillModels;
        public GameObject[] laserScopes;
        public GameObject[] muzzleFlashEffects;
        public ParticleSystem[] shellEjectEffects;
        public AudioClip sound;
        /// <summary>
        /// Highest change id applied to this slot so far; ShowSkillModels ignores requests with a
        /// smaller id.
        /// </summary>
        public ulong skillModelsChangeId;
    };

    /// <summary>
    /// Tracks the requested shadow state, which EnableShadow updates before its fade finishes so
    /// that a repeated request for the same state is ignored.
    /// </summary>
    bool shadowIsEnabled = true;
    GameObject blobShadow;

    GameObject anchorGUI;

    /// <summary>
    /// Names of particle effects started by PlayParticlesLoop that are still running, so a repeated
    /// event does not restart them.
    /// </summary>
    private readonly HashSet<string> playingParticles = new HashSet<string>();

    SkillResources[] skillsResources;
    AudioSource audioSource;


    AudioClip[] stepSounds;
    AudioClip[] dieSounds;

    /// <summary>
    /// Slot used by shell eject, muzzle flash, the "shot" sound and SwitchSkillModels; set from
    /// outside through SetActiveSkill.
    /// </summary>
    int activeSkillIndex;
    /// <summary>
    /// Shared flag read by StopGunRotationOnStopAnimation; clearing it lets any waiting coroutine
    /// exit on its next frame.
    /// </summary>
    bool needStopGunRotationOnStopAnimation;

    /// <summary>
    /// Stepped by Update rather than by StartCoroutine, so ShowSkillModels can cancel it for the
    /// primary slot just by setting the field to null.
    /// </summary>
    IgCoroutine showWeaponOnStopAnimation;

    /// <summary>
    /// Runs during AddComponent in Create, so the audio source exists before Create returns; an
    /// existing AudioSource on the object is kept with its own settings.
    /// </summary>
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            // A newly added source gets linear falloff, full volume up to 12 units and silence
            // beyond 50, and stays silent until a clip is played on purpose.
            audioSource.minDistance = 12.0f;
            audioSource.maxDistance = 50.0f;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.playOnAwake = false;
        }
    }

    /// <summary>
    /// Returns the body GameObject rather than the component, and attaches the unit only after the
    /// body is fully built.
    /// </summary>
    public static GameObject Create(IgUnit unit, GameObject parentObject, bool forceCreateShadow)
    {
        var resources = Create(unit.name, unit.statId, unit.GetDescAmmunitions(), parentObject, forceCreateShadow);
        if (resources == null)
            return null;

        resources.unit = unit;
        return resources.bodyResources;
    }

    /// <summary>
    /// Maps an ammunition type to its entry in the per-unit ammunition array, with null for a
    /// missing array or for an array too short for that type.
    /// </summary>
    static string GetDescAmmunition(string[] ammunitions, IgDatabase.Ammunition.AmmunitionType at)
    {
        if (ammunitions == null || ammunitions.Length <= (int)at)
            return null;

        return ammunitions[(int)at];
    }

    /// <summary>
    /// Returns null when the stat is unknown, when the body ammunition source has no usable first
    /// prefab, or when instantiation fails; weapon slots with no source simply stay empty.
    /// </summary>
    public static IgUnitResources Create(string unitName, string statId, string[] ammunitions, GameObject parentObject, bool forceCreateShadow)
    {
        var stat = IgDatabase.instance.GetStatById(statId);
        if (stat == null)
            return null;

        var r = stat.resources;
        
        var bodyAsrcId = GetDescAmmunition(ammunitions, IgDatabase.Ammunition.AmmunitionType.BODY);
        var bodyAsrc = IgDatabase.instance.FindAmmunitionSource(bodyAsrcId);
        if (bodyAsrc == null || bodyAsrc.prefabs == null || bodyAsrc.prefabs.Length == 0 || string.IsNullOrEmpty(bodyAsrc.prefabs[0]))
            return null;
        
        // The three-argument overload resets the local transform, so the body sits at the parent's
        // origin.
        var body = InstantiatePrefab(parentObject, bodyAsrc.prefabs[0], "body");
        if (body == null)
            return null;

        // The animator is added before this component, because the resources keep a reference to
        // it for filtering every animation event.
        var animator = body.AddComponent<IgUnitAnimator>();
        animator.SetPrefabName(bodyAsrc.prefabs[0]);
        animator.SwitchToIdle(); // first switch for create all needed animations components
        if (stat.disable_si)
            animator.DisableSpecialIdles();

        // The component lives on the body object, not on the parent, so Destroy and the animation
        // events act on the body.
        var resources = body.AddComponent<IgUnitResources>();
        resources.unitStatId = statId;
        resources.animator = animator;
        resources.bodyResources = body;
        resources.bodyRenderer = body.GetComponentInChildren<Renderer>();
        // Three slots, one for each IgSkill.Type value used below.
        resources.skillsResources = new SkillResources[3];

        // setup primary weapon
        var weaponAsrc = GetDescAmmunition(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON);
        // Weapons are searched from the parent transform, so attachment points inside the body
        // prefab are found; each prefab keeps the name "skillN", which is the name Destroy
        // removes.
        InstantiateSkillResources(weaponAsrc, parentObject.transform, "skill1", ref resources.skillsResources[(int)IgSkill.Type.Primary]);
        // Change id 0 is the lowest possible, so any later call that gets an id from NextChangeID
        // overrides these initial states.
        resources.ShowSkillModels((int)IgSkill.Type.Primary, !stat.not_show_primary, 0UL);
        
        // setup secondary weapon
        var weaponA_asrc = GetDescAmmunition(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON_SA);
        InstantiateSkillResources(weaponA_asrc, parentObject.transform, "skill2", ref resources.skillsResources[(int)IgSkill.Type.SecondaryA]);
        resources.ShowSkillModels((int)IgSkill.Type.SecondaryA, false, 0UL);

        // setup third weapon
        var weaponB_asrc = GetDescAmmunition(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON_SB);
        InstantiateSkillResources(weaponB_asrc, parentObject.transform, "skill3", ref resources.skillsResources[(int)IgSkill.Type.SecondaryB]);
        resources.ShowSkillModels((int)IgSkill.Type.SecondaryB, false, 0UL);

        // Finds an object named FX_CollisionPlane anywhere under the body, hands it to
        // Radical.SetParentRadical with the body transform, then zeroes its local position.
        IgUtils.Enumerate(body, delegate (GameObject obj)
        {
            if(obj.name == "FX_CollisionPlane")
            {
                Radical.SetParentRadical(obj.transform, body.transform);
                obj.transform.localPosition = Vector3.zero;
                return false;
            }
            return true;
        });
        // FakeShadowMode always returns true, so a shadow is created here whatever
        // forceCreateShadow says.
        if (IgUnitResources.FakeShadowMode() || forceCreateShadow)
            resources.CreateShadow();

        if (body.GetComponent<Collider>() == null)
        {
            // Fallback collider for bodies whose prefab has none: height 2 and radius 0.5 along
            // direction 1 (the Y axis), with the center at half the height, (0, 1, 0), so the
            // capsule's bottom rests on the body's origin.
            var col = body.AddComponent<CapsuleCollider>();
            col.height = 2.0f;
            col.radius = 0.5f;
            col.direction = 1;
            col.center = new Vector3(0f, col.height / 2f, 0f);
        }

        resources.stepSounds = LoadAudioClips(r.step_sounds);
        resources.dieSounds = LoadAudioClips(r.die_sounds);

        // Every slot starts with lasers, muzzle flashes and shells off; for an empty secondary
        // slot MuzzleFlash falls back to the primary slot's flashes.
        for( int i = 0; i < resources.skillsResources.Length; ++i )
        {
            resources.ShowLaserScope(false, i);
            resources.MuzzleFlash(false, i);
            resources.ShellEject(false, i);

            // hack for disable shells after resurrect
            SetActiveParticles(resources.skillsResources[i].shellEjectEffects, false);
        }

        // The primary slot is active until SetActiveSkill chooses another.
        resources.activeSkillIndex = (int)IgSkill.Type.Primary;

        // Only this stat id gets the extra weapon attachment step below.
        if (stat.id == "CHA_Machinegun_1")
            CorrectRanec(body.transform, resources.skillsResources[(int)IgSkill.Type.Primary]);

        // The GUI anchor goes under the named child when one is configured and found; otherwise,
        // including when the name is empty, it goes under the body.
        var anchorParent = body;
        if(!string.IsNullOrEmpty(r.gui_anchor_parent))
        {
            anchorParent = body.FindChild(r.gui_anchor_parent);
            if (anchorParent == null)
                anchorParent = body;
        }
        // With resetLocal false, the prefab is instantiated without resetting its local transform.
        resources.anchorGUI = IgUtils.InstantiatePrefab(r.gui_anchor, "gui_anchor", anchorParent, false);
        if(resources.anchorGUI != null)
        {
            for (var i = 0; i < resources.anchors.Length; ++i)
            {
                // Copies the loop variable so that each delegate reads the index of its own pass.
                var i_ = i; // for closure
                resources.anchorGUI.FindRecursively(delegate (GameObject x) {
                    if (x.name.Equals(((Anchor)i_).ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        resources.anchors[i_] = x;
                        return true;
                    }
                    return false;
                });
            }
        }

        return resources;
    }

    /// <summary>
    /// Takes the first model of the given slot and, when the body has a "ranec" transform and that
    /// model has a "gun_ranec" transform, passes the pair to Radical.SetParentRadical and zeroes
    /// the local position and rotation of "gun_ranec".
    /// </summary>
    public static void CorrectRanec(Transform bodyTransform, SkillResources skillResources)
    {
        if (skillResources.skillModels == null)
            return; 

        var weaponModel = skillResources.skillModels[0];
        var t = IgUtils.FindTransform("ranec", bodyTransform);
        var wt = IgUtils.FindTransform("gun_ranec", weaponModel.transform);

        if (t != null && wt != null)
        {
            Radical.SetParentRadical(wt, t);
            wt.localPosition = Vector3.zero;
            wt.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Removes children of the parent named skill1 to skill3 and "body", then the shadow, the GUI
    /// anchor and the component itself; resources may be null, in which case only the named
    /// children are removed.
    /// </summary>
    public static void Destroy(IgUnitResources resources, GameObject parentObject)
    {
        for (int i = 0; i < 3; ++i)
            KillChildrenByName(parentObject, "skill" + (i + 1));

        const string objName = "body";
        KillChildrenByName(parentObject, objName);

        if (resources != null)
        {
            resources.DestroyShadow();
            Util.DestroyImmediateSafe(resources.anchorGUI);
            Util.DestroyImmediateSafe(resources);
        }
    }

    public static bool FakeShadowMode()
    {
        return true; // always use fake shadow
    }

    /// <summary>
    /// Does nothing when a shadow already exists, and leaves shadowIsEnabled unchanged when the
    /// stat has no shadow prefab.
    /// </summary>
    public void CreateShadow()
    {
        if (blobShadow != null)
            return;

        blobShadow = CreateShadowObject(bodyResources, unitStatId);
        if (blobShadow != null)
            shadowIsEnabled = true;

    }

    /// <summary>
    /// Returns null for an unknown stat or an empty blob_shadow entry; the shadow is named "shadow"
    /// and keeps the prefab's own local transform.
    /// </summary>
    public static GameObject CreateShadowObject(GameObject _parent, string _unitStatId)
    {
        var stat = IgDatabase.instance.GetStatById(_unitStatId);
        if (stat == null)
            return null;

        var r = stat.resources;
        if (string.IsNullOrEmpty(r.blob_shadow))
            return null;

        return InstantiatePrefab(_parent, r.blob_shadow, "shadow", false);
    }

    public void DestroyShadow()
    {
        if (blobShadow == null)
            return;

        Util.DestroyImmediateSafe(blobShadow);
        blobShadow = null;
    }

    /// <summary>
    /// Cancels any fade in progress and applies the state at once; this works only because
    /// EnableShadow starts the fade by method name, which is the form StopCoroutine by name can
    /// stop.
    /// </summary>
    public void EnableShadowImmediately(bool show)
    {
        StopCoroutine("EnableShadowImpl");
        shadowIsEnabled = show;
        if (blobShadow != null)
            blobShadow.SetRenderableRecursively(show);
    }

    /// <summary>
    /// Skips requests matching the current state, and restarts the fade when the state flips while
    /// a fade is running.
    /// </summary>
    public void EnableShadow(bool show)
    {
        if (shadowIsEnabled == show)
            return;

        StopCoroutine("EnableShadowImpl");
        shadowIsEnabled = show;
        StartCoroutine("EnableShadowImpl", show);
    }

    /// <summary>
    /// Fades the alpha of every shadow renderer with exactly one material that has a _Color
    /// property, then restores the original shared materials and sets the final visibility; with no
    /// shadow nothing happens.
    /// </summary>
    IEnumerator EnableShadowImpl(bool show)
    {
        if (blobShadow != null)
        {
            //wait end animation
            var initMaterials = new Dictionary<Renderer, Material>();
            var propName = "_Color";
            IgUtils.ForeachRecursively(blobShadow, delegate(GameObject o)
            {
                var rs = o.GetComponents<Renderer>();
                if (rs == null)
                    return;

                foreach (var r in rs)
                {
                    // необходимо учесть случай, когда разрабу захочется сделать
                    // тень из набора спрайтов

                    if (r.sharedMaterials == null)
                        continue;

                    if (r.sharedMaterials.Length != 1)
                        continue;

                    var baseMat = r.sharedMaterial;
                    if (baseMat == null)
                        continue;

                    if (!baseMat.HasProperty(propName))
                        continue;

                    // The original shared material is saved so the per-renderer copy made by
                    // writing renderer.material can be swapped back out after the fade.
                    initMaterials[r] = baseMat;
                }
            });

            if (initMaterials.Count > 0)
            {
                // sharp animation
                float startTime = Time.time;
                // Fade length in seconds; for example 0.25 s into a hide gives t = 0.25 / 0.5 =
                // 0.5 and alpha 1 - 0.5 = 0.5, while a show uses alpha t.
                float endTime = 0.5f;
                float t;
                while (Time.time < (startTime + endTime))
                {
                    t = (Time.time - startTime) / endTime;
                    var color = new Color(1f, 1f, 1f, (show) ? t : 1f - t);
                    foreach (var r in initMaterials)
                    {
                        if (r.Key && r.Key.material)
                            r.Key.material.color = color;
                    }

                    yield return null;
                }

                // Destroys the per-renderer material copy made during the fade and puts the
                // original back, so the shadow ends on the same shared material it started with.
                foreach (var r in initMaterials)
                {
                    if (r.Key && r.Key.sharedMaterial != r.Value)
                    {
                        Object.Destroy(r.Key.sharedMaterial); // for clean
                        r.Key.sharedMaterial = r.Value;
                    }
                }
            }// end animation

            // Visibility is set only after the fade, so a hidden shadow disappears and a shown one
            // becomes renderable at the end.
            blobShadow.SetRenderableRecursively(show);
            yield break;
        }
    }

    /// <summary>
    /// Destroys each object named by name that IgUtils.ForeachChildren visits under the parent.
    /// </summary>
    private static void KillChildrenByName(GameObject parent, string name)
    {
        IgUtils.ForeachChildren(parent, delegate(GameObject c) {
            if (c.name == name)
                Util.DestroyImmediateSafe(c);
        });
    }

    /// <summary>
    /// Thin wrapper that fixes the argument order used by this class; resetLocal decides whether
    /// the new object's local transform is reset.
    /// </summary>
    public static GameObject InstantiatePrefab(GameObject parent, string prefab, string name, bool resetLocal)
    {
        var obj = IgUtils.InstantiatePrefab(prefab, name, parent, resetLocal);

        return obj;
    }

    public static GameObject InstantiatePrefab(GameObject parent, string prefab, string name)
    {
        var obj = InstantiatePrefab(parent, prefab, name, true);

        return obj;
    }

    /// <summary>
    /// A missing ammunition source leaves the slot untouched, with null arrays and no sound;
    /// otherwise the sound is loaded even when no model could be placed.
    /// </summary>
    static void InstantiateSkillResources(string ammunitionSource, Transform parent, string name, ref SkillResources skillResources)
    {
        var asrc = IgDatabase.instance.FindAmmunitionSource(ammunitionSource);
        if (asrc == null)
            return;

        InstantiateSkillPrefabs(asrc.prefabs, parent, name, ref skillResources);

        skillResources.sound = LoadAudioClip(asrc.sound);
    }

    /// <summary>
    /// Places prefab 0 at the "Wp_L" point and prefab 1 at the "Wp_R" point under parent, then
    /// sorts the effect objects inside each model into muzzle flashes, shell ejectors and laser
    /// scopes by lowercase name.
    /// </summary>
    public static void InstantiateSkillPrefabs(string[] asoPrefabs, Transform parent, string name, ref SkillResources skillResources)
    {
        GameObject objL = null;
        GameObject objR = null;
        GameObject[] laserScopes = new GameObject[0];
        GameObject[] muzzleFlashes = new GameObject[0];
        ParticleSystem[] shellEjects = new ParticleSystem[0];

        // Checks run in order, so a name containing "muzzleflash" is never tested for "shells" or
        // "laser"; an object with "shells" in its name but no ParticleSystem falls through to
        // return true without a laser check.
        IgUtils.EnumerateAction recursionAction = delegate(GameObject obj)
        {
            var objName = obj.name.ToLower();
            if(objName.Contains("muzzleflash"))
            {
                IgObjectWithoutContour.Add(obj);

                // Flashes under an object named SpecialMuzzle are switched off and kept out of the
                // slot's flash list, so MuzzleFlash never plays them.
                if (obj.transform.parent != null && obj.transform.parent.gameObject.name == "SpecialMuzzle")
                {
                    obj.SetActiveSafe(false, true);
                }
                else
                {
                    IgUtils.ArrayAppend(ref muzzleFlashes, obj);
                }
                return false;
            }
            else
            if(objName.Contains("shells"))
            {
                var shell = obj.GetComponent<ParticleSystem>();
                if (shell)
                {
                    IgUtils.ArrayAppend(ref shellEjects, shell);
                    return false;
                }
            }
            else
            if (objName.Contains("laser"))
            {
                IgUtils.ArrayAppend(ref laserScopes, obj);
                return false;
            }
            return true;
        };

        // Each side is skipped when its prefab entry is missing or empty or when the attachment
        // point is absent from the hierarchy.
        if (asoPrefabs != null && asoPrefabs.Length >= 1 && !string.IsNullOrEmpty(asoPrefabs[0]))
        {
            var attach = IgUtils.FindTransform("Wp_L", parent);
            if(attach)
            {
                objL = InstantiatePrefab(attach.gameObject, asoPrefabs[0], name);
                if (objL != null)
                    IgUtils.Enumerate(objL, recursionAction);
            }
        }

        if (asoPrefabs != null && asoPrefabs.Length >= 2 && !string.IsNullOrEmpty(asoPrefabs[1]))
        {
            var attach = IgUtils.FindTransform("Wp_R", parent);
            if(attach)
            {
                objR = InstantiatePrefab(attach.gameObject, asoPrefabs[1], name);
                if (objR != null)
                    IgUtils.Enumerate(objR, recursionAction);
            }
        }

        // The slot is written only if at least one model was created, so a failed placement keeps
        // skillModels null and the slot counts as empty; the left model, when present, is always
        // at index 0.
        if (objL || objR)
        {
            skillResources.skillModels = new GameObject[0];
            if (objL) IgUtils.ArrayAppend(ref skillResources.skillModels, objL);
            if (objR) IgUtils.ArrayAppend(ref skillResources.skillModels, objR);

            skillResources.laserScopes = laserScopes;
            skillResources.muzzleFlashEffects = muzzleFlashes;
            skillResources.shellEjectEffects = shellEjects;
        }
    }

    /// <summary>
    /// Clips that fail to load are dropped, so the result can be shorter than the name list or
    /// empty.
    /// </summary>
    static AudioClip[] LoadAudioClips(string[] filenames)
    {
        var clips = new AudioClip[0];
        foreach (var filename in filenames)
        {
            var clip = LoadAudioClip(filename);
            if (clip)
                IgUtils.ArrayAppend(ref clips, clip);
        }
        return clips;
    }

    /// <summary>
    /// Loads through IgResources and casts the result to AudioClip.
    /// </summary>
    static AudioClip LoadAudioClip(string filename)
    {
        return (AudioClip)IgResources.i.Load(filename);
    }

    /// <summary>
    /// Returns null for any anchor not found at creation, and for every anchor when the GUI anchor
    /// prefab failed to instantiate.
    /// </summary>
    public GameObject GetAnchor(Anchor a)
    {
        return anchors[(int)a];
    }

    // shell eject
    void ShellEject(bool enable, int skillIndex)
    {
        // Out-of-range indices are ignored instead of throwing.
        if (skillIndex < 0 || skillIndex >= skillsResources.Length)
            return;

        var sr = skillsResources[skillIndex];
        if (sr.shellEjectEffects != null)
        {
            // Shell objects are kept inactive between shots, so they are activated before Play; a
            // disable only stops the particles and leaves the objects active until
            // DisableShellsAfterFinish runs.
            if(enable)
                SetActiveParticles(sr.shellEjectEffects, true);

            foreach (var p in sr.shellEjectEffects)
            {
                if (enable)
                    p.Play();
                else
                    p.Stop();
            }

            // Each enable starts its own watcher, which turns the shell objects off once no system
            // in the set is still playing.
            if (enable)
                StartCoroutine(DisableShellsAfterFinish(sr.shellEjectEffects));
        }
    }

    /// <summary>
    /// Polls once per frame; null entries count as finished, so an empty or fully destroyed set
    /// deactivates at once.
    /// </summary>
    static IEnumerator DisableShellsAfterFinish(ParticleSystem[] effects)
    {
        while (true)
        {
            bool allFinished = true;
            foreach (var i in effects)
            {
                if (i != null && i.isPlaying)
                {
                    allFinished = false;
                    break;
                }
            }

            if (allFinished)
                break;

            yield return null;
        }
        SetActiveParticles(effects, false);
    }

    /// <summary>
    /// Switches the GameObjects holding the systems, skipping null entries and a null array.
    /// </summary>
    private static void SetActiveParticles(ParticleSystem[] effects, bool e)
    {
        if (effects == null)
            return;

        foreach (var p in effects)
            if(p != null)
                p.gameObject.SetActiveSafe(e, true);
    }

    // animation event: EnableShellEject
    void EnableShellEject(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        // The event's float parameter is the time in seconds before shells are stopped again.
        float duration = animEvent.floatParameter;
        StartCoroutine(EnableShellEjectImpl(duration));
    }

    IEnumerator EnableShellEjectImpl(float duration)
    {
        // The slot index is captured at the start so the same slot is stopped even if the active
        // skill changes during the wait.
        int skillIndex = activeSkillIndex;
        ShellEject(true, skillIndex);
        yield return new WaitForSeconds(duration);
        ShellEject(false, skillIndex);
    }

    // muzzle flash
    public void MuzzleFlash(bool enable, int skillIndex)
    {
        // A secondary slot is used only when it has models; index 0 and empty secondary slots use
        // the primary slot, so a secondary skill without its own weapon flashes on the primary
        // gun.
        IgUtils.Assert(skillIndex >= 0 && skillIndex < skillsResources.Length, "MuzzleFlash error: " + skillIndex + "/n" + unitStatId);
        SkillResources sr;
        if (skillIndex > (int)IgSkill.Type.Primary && skillIndex < skillsResources.Length && skillsResources[skillIndex].skillModels != null)
            sr = skillsResources[skillIndex];
        else
            sr = skillsResources[(int)IgSkill.Type.Primary];

        if (sr.muzzleFlashEffects != null)
        {
            foreach (var g in sr.muzzleFlashEffects)
            {
                // Each flash object is toggled as a whole, its legacy Animation clips are
                // restarted from time 0 or stopped, and every ParticleSystem below it is played or
                // stopped.
                g.SetActiveRecursivelySafe(enable);
                if (g.animation)
                {
                    foreach (AnimationState anim in g.animation)
                    {
                        if (enable)
                        {
                            g.animation[anim.name].time = 0f;
                            g.animation.Play(anim.name);
                        }
                        else
                            g.animation.Stop(anim.name);
                    }
                }

                IgUtils.EnumerateAction onEnum = delegate(GameObject obj)
                {
                    ParticleSystem p = obj.GetComponent<ParticleSystem>();
                    if (p)
                    {
                        if (enable)
                            p.Play();
                        else
                            p.Stop();
                    }

                    return true;
                };

                IgUtils.Enumerate(g, onEnum);
            }
        }
    }

    // animation event: EnableMuzzleFlash
    void EnableMuzzleFlash(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        // The event's float parameter is how many seconds the flash stays on.
        float duration = animEvent.floatParameter;
        StartCoroutine(EnableMuzzleFlashImpl(duration));
    }

    IEnumerator EnableMuzzleFlashImpl(float duration)
    {
        // Captured so that the flash turned off is on the same slot that was turned on.
        int skillIndex = activeSkillIndex;
        MuzzleFlash(true, skillIndex);
        yield return new WaitForSeconds(duration);
        MuzzleFlash(false, skillIndex);
    }

    // enemy hit
    public void EnemyHit(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        IgAiTaskDoDamage task = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        if (task != null)
            task.PlayHitAnimations();
    }

    // enemy blood
    public void EnemyBlood(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        // The event's string picks the blood effect; any value other than "buckshot", "slash" or
        // "explosion" uses bullet blood.
        string bloodType = animEvent.stringParameter;
        IgAiTaskDoDamage task = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        if (task != null)
        {
            IgUnit.DamageType damageType = IgUnit.DamageType.Bullet;
            if (bloodType == "buckshot")
                damageType = IgUnit.DamageType.Buckshot;
            else
            if (bloodType == "slash")
                damageType = IgUnit.DamageType.Slash;
            else
            if (bloodType == "explosion")
                damageType = IgUnit.DamageType.Explosion;

            task.PlayBloodEffects(damageType);
        }
    }

    // play skill effects
    public void PlaySkillEffects(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        var task = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        // The task may be null here; PlaySkillEffectsImpl then does nothing.
        PlaySkillEffectsImpl(animEvent.stringParameter, unit, task);
    }

    /// <summary>
    /// Spawns "Prefabs/FX/" + prefabName at the cell center, naming the object with slashes turned
    /// into underscores, so "Fire/Big" loads "Prefabs/FX/Fire/Big" as "Fire_Big"; removal after the
    /// effect ends is scheduled only when IgCombat exists.
    /// </summary>
    static void StartEffectOnCell(IgCoord cell, string prefabName)
    {
        var fx = IgUtils.InstantiatePrefabAtPosition("Prefabs/FX/" + prefabName, prefabName.Replace('/', '_'), IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(cell), Quaternion.identity);
        if (fx && IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
            IgSingletonMonoBehaviour<IgCombat>.i.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(fx));
    }

    /// <summary>
    /// The type string from the animation event chooses where the skill's effect appears: on the
    /// caster, on splash targets, on the target unit, on the next target cell, or on every splash
    /// cell.
    /// </summary>
    public static void PlaySkillEffectsImpl(string type, IgUnit _unit, IgAiTaskDoDamage task)
    {
        if (task != null)
        {
            var skill = task.skill;
            // With effect_at_cell set, the effect is spawned once on the caster's cell instead of
            // being attached to the caster.
            if (type == "self" && skill.raw.use_effect_self != string.Empty && _unit != null)
            {
                if(!skill.raw.effect_at_cell)
                    _unit.AddSkillFX(skill, skill.raw.use_effect_self);
                else
                    StartEffectOnCell(_unit.coord, skill.raw.use_effect_self);
            }
            else
            if (type == "splash" && skill.raw.use_effect_splash != string.Empty)
            {
                foreach(var u in task.GetSplashDamageUnits())
                {
                    // Units for which isDeny returns true for this skill get no effect.
                    if(!u.isDeny(skill))
                        u.AddSkillFX(skill, skill.raw.use_effect_splash);
                }
            }
            else
            if(type == "target" && skill.raw.use_effect_target != string.Empty && task.targetUnit != null)
            {
                // A continuous skill that has a parent adds no target effect here.
                if(!skill.isContinuous || skill.parent == null)
                {
                    if (!task.targetUnit.isDeny(skill))
                        task.targetUnit.AddSkillFX(skill, skill.raw.use_effect_target);
                }
            }
            else
            if (type == "targetcell" && skill.raw.use_effect_target != string.Empty)
            {
                if(task.targetCell.isValid)
                {
                    var cell = task.targetCell;
                    // The current cell is read before the task advances, so each "targetcell"
                    // event plays on the next cell in turn.
                    task.AdvanceTargetCell();
                    StartEffectOnCell(cell, skill.raw.use_effect_target);
                }
            }
            else
			if (type == "splashcells" && skill.raw.use_effect_target != string.Empty )
            {
				// The returned values are indices into the visibility array, from which each
				// cell's coordinate is read.
				foreach (int i in IgCombat.i.FindSplashDamageCells(skill, IgCoord.invalid))
				{
					StartEffectOnCell( IgGame.i.visibility[i].coord, skill.raw.use_effect_target );
				}
			}
		}
    }

    // PlaySound
    public void PlaySound(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        // Strings other than the four cases are ignored.
        switch (animEvent.stringParameter)
        {
            case "step":    // animation step sound
                // Steps are heard only in the run state, with pitch 0.8 to 1.2 and volume 0.5 to
                // 1.0.
                if (animator.state == IgUnitAnimator.State.Run)
                    PlayRandomSound(stepSounds, 0.8f, 1.2f, 0.5f, 1.0f);
                break;

            case "die":     // animation die sound
                PlayDieSound();
                break;

            case "shot":    // animation shot sound
                PlaySkillSound(activeSkillIndex);
                break;

            case "":        // stop animation sound
                if (audioSource != null)
                    audioSource.Stop();
                break;
        }
    }

    /// <summary>
    /// A slot with no sound borrows the primary slot's sound; a slot with models gets pitch between
    /// 0.8 and 1.2, a slot without models plays at exactly 1.0, volume 0.8 to 1.0.
    /// </summary>
    public void PlaySkillSound(int skillId)
    {
        var clip = (skillsResources[skillId].sound != null ? skillsResources[skillId].sound : skillsResources[(int)IgSkill.Type.Primary].sound);
        float duration = (skillsResources[skillId].skillModels == null || skillsResources[skillId].skillModels.Length <= 0 ? 0.0f : 0.2f);
        PlaySound(clip, 1.0f - duration, 1.0f + duration, 0.8f, 1.0f);
    }

    /// <summary>
    /// AI-team units that are not the maxi boss get a pitch between 0.8 and 1.2, all others a fixed
    /// pitch of 1.0.
    /// </summary>
    public void PlayDieSound()
    {
        float minPitch = 1f;
        float maxPitch = 1f;
        if(unit != null && unit.originalTeam.isAITeam && !unit.isMaxiBoss)
        {
            minPitch = 0.8f;
            maxPitch = 1.2f;
        }
        PlayRandomSound(dieSounds, minPitch, maxPitch, 0.5f, 1.0f);
    }

    void PlayRandomSound(AudioClip[] clips, float pitchMin, float pitchMax, float volumeMin, float volumeMax)
    {
        if (audioSource == null || clips == null || clips.Length == 0)
            return;

        // The integer Range excludes its upper bound, so every clip index from 0 to Length - 1 can
        // be picked.
        int i = UnityEngine.Random.Range(0, clips.Length);
        PlaySound(clips[i], pitchMin, pitchMax, volumeMin, volumeMax);
    }

    void PlaySound(AudioClip clip, float pitchMin, float pitchMax, float volumeMin, float volumeMax)
    {
        if (IgAudioManager.i.disabledSfxSounds)
            return;

        if (audioSource == null || clip == null)
            return;

        // Pitch is scaled by Time.timeScale, so at half game speed a roll of 1.0 plays at pitch
        // 0.5.
        audioSource.pitch = UnityEngine.Random.Range(pitchMin, pitchMax) * Time.timeScale;
        audioSource.volume = UnityEngine.Random.Range(volumeMin, volumeMax);
        // PlayOneShot lets overlapping sounds from this source play together.
        audioSource.PlayOneShot(clip);
    }

    // change barrel speed
    void ChangeBarrelSpeed(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;
        
        // A nonzero int parameter speeds the barrel up and zero slows it down; nothing else
        // happens when the body has no IgSannyGunRotation.
        bool enable = animEvent.intParameter != 0;
        if (SetupBarrelSpeed(enable))
        {
            // After a speed-up, a watcher slows the barrel when the triggering animation state
            // ends; after a slow-down, clearing the flag makes any waiting watcher exit without
            // acting.
            if (enable)
                StartCoroutine(StopGunRotationOnStopAnimation(animEvent.animationState));
            else
                needStopGunRotationOnStopAnimation = false;
        }
    }

    /// <summary>
    /// Applies the speed to every IgSannyGunRotation anywhere under the body, and reports whether
    /// at least one was found.
    /// </summary>
    bool SetupBarrelSpeed(bool enable)
    {
        var found = false;
        IgUtils.Enumerate(bodyResources, delegate (GameObject obj)
        {
            var gr = obj.GetComponent<IgSannyGunRotation>();
            if (gr)
            {
                gr.ChangeSpeed(enable);
                found = true;
            }
            return true;
        });
        return found;
    }

    /// <summary>
    /// Sets the shared flag on entry, so a newer speed-up keeps older watchers running as well; a
    /// null state ends the wait with no change.
    /// </summary>
    IEnumerator StopGunRotationOnStopAnimation(AnimationState state)
    {
        needStopGunRotationOnStopAnimation = true;
        while (needStopGunRotationOnStopAnimation)
        {
            if (state == null)
                break;
            if(!state.enabled)
            {
                SetupBarrelSpeed(false);
                break;
            }
            yield return null;
        }
    }

    // animation event: HideWeapon
    public void TemporaryHideWeapon(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        // A fresh id makes this hide newer than any earlier change, and the same id is reused for
        // the later show.
        ulong cid = NextChangeID();
        ShowSkillModels((int)IgSkill.Type.Primary, false, cid);

        // Assigned after the hide, because hiding the primary slot clears this field; Update then
        // steps it each frame.
        showWeaponOnStopAnimation = new IgCoroutine(ShowWeaponOnStopAnimation(animEvent.animationState, cid));
    }

    /// <summary>
    /// Shows the primary weapon once the animation state is disabled; if another change with a
    /// higher id came in meanwhile, ShowSkillModels ignores this show.
    /// </summary>
    IEnumerator ShowWeaponOnStopAnimation(AnimationState state, ulong cid)
    {
        while (state != null)
        {
            if (!state.enabled)
            {
                ShowSkillModels((int)IgSkill.Type.Primary, true, cid);
                break;
            }
            yield return null;
        }
    }

    public void SetActiveSkill(int skillIndex)
    {
        this.activeSkillIndex = skillIndex;
    }

    public void ShowWeapon(int skillIndex)
    {
        // Gets a new id so this request overrides any pending delayed show or hide.
        ShowSkillModels(skillIndex, true, NextChangeID());
    }

    public void HideWeapon(int skillIndex)
    {
        ShowSkillModels(skillIndex, false, NextChangeID());
    }

    /// <summary>
    /// All slots share one id so each call is applied, leaving only the chosen slot visible; for
    /// example, with the last id at 5, all three calls use 6 and pass the check.
    /// </summary>
    public void SwitchWeapon(IgSkill.Type skillIndex)
    {
        var cid = NextChangeID();

        for (int i = 0; i < skillsResources.Length; i++)
            ShowSkillModels(i, (((int)skillIndex) == i), cid);
    }

    /// <summary>
    /// Ignores requests older than the slot's last change, so equal ids pass and one coroutine can
    /// both hide and restore with the same id; for example, after TemporaryHideWeapon uses id 5 and
    /// SwitchWeapon uses 6, the delayed show with 5 is dropped.
    /// </summary>
    public void ShowSkillModels(int skillIndex, bool show, ulong chId)
    {
        if (chId < skillsResources[skillIndex].skillModelsChangeId) 
            return;
        // The id is recorded before the empty-slot check, so it advances even for a slot without
        // models.
        skillsResources[skillIndex].skillModelsChangeId = chId;

        if (skillsResources[skillIndex].skillModels == null)
            return;

        // Any change to the primary slot cancels the pending show-after-animation.
        if (skillIndex == (int)IgSkill.Type.Primary)
            showWeaponOnStopAnimation = null;

        foreach (var obj in skillsResources[skillIndex].skillModels)
        {
            // Models are activated only while the body is active, but they can always be
            // deactivated, and rendering is switched in both cases.
            if (bodyResources.IsActiveSafe() || !show)
                obj.SetActiveSafe(show, true);
            IgUtils.SetRenderableRecursively(obj, show);
        }
    }

    // animation event: SwitchSkillModels
    void SwitchSkillModels(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;

        // Does nothing while the primary skill is active.
        if (activeSkillIndex != (int)IgSkill.Type.Primary)
            StartCoroutine(SwitchSkillModelsImpl(duration));
    }

    /// <summary>
    /// Shows the active slot's model in place of the primary one for the given seconds, then swaps
    /// back; a newer change with a higher id cancels the swap back.
    /// </summary>
    IEnumerator SwitchSkillModelsImpl(float duration)
    {
        int n = activeSkillIndex;
        var cid = NextChangeID();
        ShowSkillModels((int)IgSkill.Type.Primary, false, cid);
        ShowSkillModels(n, true, cid);
        yield return new WaitForSeconds(duration);
        ShowSkillModels((int)IgSkill.Type.Primary, true, cid);
        ShowSkillModels(n, false, cid);
    }

    void HidePrimarySkillModel(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;
        StartCoroutine(HideSkillModelImpl((int)IgSkill.Type.Primary, animEvent.animationState, duration));
    }

    /// <summary>
    /// Hides the slot until its animation state stops playing or the duration runs out, whichever
    /// comes first; for example, with a duration of 1.0 and a clip ending at 0.4 s, the model
    /// returns at about 0.4 s, and with a duration of 0 it returns on the same frame.
    /// </summary>
    IEnumerator HideSkillModelImpl(int n, AnimationState state, float duration)
    {
        var cid = NextChangeID();
        ShowSkillModels(n, false, cid);
        while (animator.animation.IsPlaying(state.name) && duration > 0.0f)
        {
            duration -= Time.deltaTime;
            yield return null;
        }
        ShowSkillModels(n, true, cid);
    }

    void ShowSecondarySkillModel(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;
        StartCoroutine(ShowSkillModelImpl((int)IgSkill.Type.SecondaryA, animEvent.animationState, duration));
    }

    void ShowThirdSkillModel(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;
        StartCoroutine(ShowSkillModelImpl((int)IgSkill.Type.SecondaryB, animEvent.animationState, duration));
    }
    
    /// <summary>
    /// Shows the slot until its animation state stops playing or the duration runs out, then hides
    /// it again, under one change id.
    /// </summary>
    IEnumerator ShowSkillModelImpl(int n, AnimationState state, float duration)
    {
        var cid = NextChangeID();
        ShowSkillModels(n, true, cid);
        while (animator.animation.IsPlaying(state.name) && duration > 0.0f)
        {
            duration -= Time.deltaTime;
            yield return null;
        }
        ShowSkillModels(n, false, cid);
    }

    /// <summary>
    /// Aiming toggles only the primary slot's laser scopes.
    /// </summary>
    public void OnAim(bool aim)
    {
        ShowLaserScope(aim, (int)IgSkill.Type.Primary);
    }

    void ShowLaserScope(bool show, int skillId)
    {
        var sr = skillsResources[skillId];
        if (sr.laserScopes == null)
            return;

        foreach (var f in sr.laserScopes)
        {
            if(f)
                f.SetActiveRecursivelySafe(show);
        }
    }

    public void ThrowObject(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        var doDamage = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        if (doDamage != null)
            ThrowObject(doDamage);
    }

    /// <summary>
    /// Marks the event as started, then looks for an IgThrowableObject in the models of the skill's
    /// slot; if there is one, a thrown copy is created and the held model is hidden, otherwise the
    /// task fires at once.
    /// </summary>
    public void ThrowObject(IgAiTaskDoDamage task)
    {
        if (unit == null)
            return;

        task.EventStarted();

        IgThrowableObject to = null;

        // A result of -1 means the skill has no resource slot, and the search is skipped.
        var skillIdx = unit.GetSkillResourceIndex(task.skill);
        if (skillIdx != -1 && skillsResources[skillIdx].skillModels != null)
        {
            foreach (var m in skillsResources[skillIdx].skillModels)
            {
                // Each call stores the component of the object it visits, so after a search to
                // stays null unless a match was found.
                IgUtils.FindAction onFind = delegate(GameObject o)
                {
                    to = o.GetComponent<IgThrowableObject>();
                    return to != null;
                };

                IgUtils.FindRecursively(m, onFind);
                if (to)
                    break;
            }
        }

        if (to)
        {
            IgThrowableObject.Create(to, task);
            to.gameObject.SetRenderableRecursively(false);
        } 
        else
        {
            task.EventFire();
        }
    }

    /// <summary>
    /// Returns the first IgCameraFxRecoil found in the slot's models in model order, or null for -1
    /// or an empty slot.
    /// </summary>
    IgCameraFxRecoil FindRecoilFX(int skillIdx)
    {
        IgCameraFxRecoil recoilFx = null;

        if (skillIdx != -1 && skillsResources[skillIdx].skillModels != null)
        {
            foreach (var m in skillsResources[skillIdx].skillModels)
            {
                IgUtils.FindAction onFind = delegate(GameObject o)
                {
                    recoilFx = o.GetComponent<IgCameraFxRecoil>();
                    return recoilFx != null;
                };

                IgUtils.FindRecursively(m, onFind);
                if (recoilFx)
                    break;
            }
        }

        return recoilFx;
    }

    public void Recoil(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        IgAiTaskDoDamage task = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        if (task != null)
        {
            var skillIdx = unit.GetSkillResourceIndex(task.skill);
            IgCameraFxRecoil recoilFx = FindRecoilFX(skillIdx);
            if (recoilFx)
                recoilFx.Fire(-unit.transform.forward);
        }
    }

    /// <summary>
    /// Takes the first IgCameraFxExplosion under the slot's models; later models are not searched
    /// once one is found.
    /// </summary>
    IgCameraFxExplosion FindExplosionFX(int skillIdx)
    {
        IgCameraFxExplosion explosionFx = null;

        if (skillIdx != -1 && skillsResources[skillIdx].skillModels != null)
        {
            foreach (var m in skillsResources[skillIdx].skillModels)
                if (!explosionFx)
                    explosionFx = m.GetComponentInChildren<IgCameraFxExplosion>();
        }

        return explosionFx;
    }

    // only for MachineGun3
    public void Explosion(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        if (unit == null)
            return;

        IgAiTaskDoDamage task = unit.taskQueue.FindByType<IgAiTaskDoDamage>();
        if (task != null)
        {
            var skillIdx = unit.GetSkillResourceIndex(task.skill);
            IgCameraFxExplosion explosionFx = FindExplosionFX(skillIdx);
            if (explosionFx)
                explosionFx.Fire();
        }
    }

    // only for MachineGun3
    public void ExplosionFX(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        ExplosionFXImpl(animEvent.stringParameter);
    }

    /// <summary>
    /// Looks up a child by the given name on this component's object, the body, and fires its
    /// explosion effect if it has one.
    /// </summary>
    public void ExplosionFXImpl(string n)
    {
        var ngo = gameObject.FindChild(n);
        if (ngo == null)
            return;

        var explosionFx = ngo.GetComponent<IgCameraFxExplosion>();
        if (explosionFx != null)
            explosionFx.Fire();
    }

    /// <summary>
    /// Skill effect objects are named by skill id, so a unit holds at most one effect object per
    /// skill.
    /// </summary>
    static string MakeSkillEffectName(IgSkill skill)
    {
        return "SkillEffect_" + skill.id;
    }

    /// <summary>
    /// Spawns a one-shot effect under the unit and has the unit destroy it when its particles and
    /// animations end.
    /// </summary>
    public static void PlayFX(IgUnit unit, string fx)
    {
        var effect = IgUtils.InstantiatePrefab("Prefabs/FX/" + fx, fx.Replace('/', '_'), unit.gameObject, true);
        if (effect)
            unit.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(effect));
    }

    /// <summary>
    /// Reference-counts skill effects: adding one that already exists under the unit only
    /// increments its counter, and a new effect starts at 1; for example, two adds then one remove
    /// leave a counter of 1 and the effect still shown.
    /// </summary>
    public void OnSkillEffectAdd(IgSkill skill, string fx)
    {
        if (unit == null)
            return;

        var name = MakeSkillEffectName(skill);
        int n = 0;

        // Only direct children of the unit are checked; an existing effect without IgSkillFx is
        // left as it is.
        var t = unit.transform.FindChild(name);
        if (t)
        {
            var f = t.GetComponent<IgSkillFx>();
            if (f)
                f.refCounter++;
            return;
        }

        var effect = IgUtils.InstantiatePrefab("Prefabs/FX/" + fx, name, unit.gameObject, true);
        if (effect != null)
        {
            IgSkillFx f = effect.GetComponent<IgSkillFx>();
            // Prefabs without their own IgSkillFx get IgDefaultSkillFx so reference counting and
            // activation always have a component.
            if (f == null)
                f = effect.AddComponent<IgDefaultSkillFx>();

            IgObjectWithoutContour.Add(effect);
            f.refCounter = n + 1;
            f.OnActivate(unit);
            // Effects of non-continuous skills remove themselves when their particles end, while
            // continuous ones stay until OnSkillEffectRemove.
            if (!skill.isContinuous)
                unit.StartCoroutine(IgParticleUtils.DestroyWhenParticlesEnds(effect));

            IgUtils.Assert(IgUtils.FindTransform(MakeSkillEffectName(skill), unit.transform) != null);
        }
    }

    public GameObject FindSkillFXObject(IgSkill skill)
    {
        if (skill == null)
            return null;

        if (unit == null)
            return null;

        return IgUtils.FindGameObject(MakeSkillEffectName(skill), unit.transform);
    }

    /// <summary>
    /// Decrements the effect's counter and, when it reaches zero or the effect has no IgSkillFx,
    /// lets it finish playing before it is destroyed.
    /// </summary>
    public void OnSkillEffectRemove(IgSkill skill)
    {
        if (unit == null)
            return;

        var effect = FindSkillFXObject(skill);
        if (effect != null)
        {
            var f = effect.GetComponent<IgSkillFx>();
            if (f != null)
                f.refCounter--;

            if (f == null || f.refCounter <= 0)
            {
                // Only an active unit can run the cleanup coroutine; on an inactive unit the
                // effect is left in place.
                if(unit.gameObject != null && unit.gameObject.IsActiveSafe())
                {
                    // The rename means FindSkillFXObject and OnSkillEffectAdd no longer find the
                    // fading effect, so a new add builds a fresh one.
                    effect.name = "_deleted_" + effect.name;
                    unit.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(effect, true));
                }
            }
        }
    }

    // animation event: PlayParticles
    public void PlayParticles(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;
        // A nonzero int parameter searches the whole subtree of the named object; a positive float
        // parameter stops the particles after that many seconds.
        var particles = PlayParticlesImpl(animEvent.stringParameter, animEvent.intParameter);
        if (duration > 0f)
            StartCoroutine(DelayedStopParticles(particles, duration));
    }

    // animation event: PlayParticlesLoop
    public void PlayParticlesLoop(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        var fxName = animEvent.stringParameter;
        // A name already looping is ignored until its animation state ends and StopParticlesLoop
        // removes it.
        if (playingParticles.Contains(fxName))
            return;

        playingParticles.Add(fxName);

        var particles = PlayParticlesImpl(fxName, animEvent.intParameter);
        StartCoroutine(StopParticlesLoop(particles, animEvent.animationState, fxName));
    }

    /// <summary>
    /// Uses a recursive search of the named object's subtree.
    /// </summary>
    public ParticleSystem[] PlayParticlesImpl(string stringParameter)
    {
        return PlayParticlesImpl(stringParameter, 1);
    }

    // animation event: PlayParticles
    public ParticleSystem[] PlayParticlesImpl(string stringParameter, int intParameter)
    {
        // Returns an empty array when the name is empty or not found, so the loops below are safe
        // to run.
        var particles = FindObjectsWith<ParticleSystem>("PlayParticles", stringParameter, intParameter != 0);

        foreach (var p in particles)
        {
            // Helper components are activated first so the systems are live before playback.
            var adp = p.GetComponent<IgAutoDestructParticles>();
            if (adp != null)
                adp.Activate();

            var idp = p.GetComponent<IgDisableInactiveParticles>();
            if (idp != null)
                idp.gameObject.SetActiveRecursivelySafe(true);
        }

        foreach (var p in particles)
        {
            // Stopping before Play restarts each system from the beginning even if it was already
            // playing.
            p.Stop(); 
            p.Play();
        }
        return particles;
    }

    public static void StopParticlesImpl(ParticleSystem[] particles)
    {
        if (particles == null || particles.Length == 0)
            return;

        foreach (var p in particles)
            p.Stop();
    }

    // animation event: StopParticles
    public void StopParticlesImpl(string stringParameter, int intParameter)
    {
        StopParticlesImpl(FindObjectsWith<ParticleSystem>("StopParticles", stringParameter, intParameter != 0));
    }

    // animation event: StopParticles
    public void StopParticles(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        StopParticlesImpl(animEvent.stringParameter, animEvent.intParameter);
    }

    IEnumerator DelayedStopParticles(ParticleSystem[] particles, float duration)
    {
        yield return new WaitForSeconds(duration);
        StopParticlesImpl(particles);
    }

    /// <summary>
    /// Waits for the animation state that started the loop to be disabled, then frees the name for
    /// reuse and stops the particles; a null state ends the wait without either step.
    /// </summary>
    IEnumerator StopParticlesLoop(ParticleSystem[] particles, AnimationState state, string fxName)
    {
        while (state != null)
        {
            if (!state.enabled)
            {
                if (playingParticles.Contains(fxName))
                    playingParticles.Remove(fxName);
                StopParticlesImpl(particles);
                break;
            }
            yield return null;
        }
    }

    // PlayAnimation
    public void PlayAnimation(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        float duration = animEvent.floatParameter;
        // Every found Animation is activated, rewound and played from the start; a positive float
        // parameter stops and deactivates them after that many seconds.
        var anims = FindObjectsWith<Animation>("PlayAnimation", animEvent.stringParameter, animEvent.intParameter != 0);
        foreach(var a in anims)
        {
            a.gameObject.SetActiveRecursivelySafe(true);
            a.Stop();
            a.Rewind();
            a.Play();
        }

        if (duration > 0.0f)
            StartCoroutine(DelayedStopAnimations(anims, duration));
    }

    public void StopAnimation(AnimationEvent animEvent)
    {
        if (animator.IsFiltered(animEvent))
            return;

        var anims = FindObjectsWith<Animation>("StopAnimation", animEvent.stringParameter, animEvent.intParameter != 0);
        StopAnimationImpl(anims);
    }

    /// <summary>
    /// Stopped animations have their objects deactivated too, so a later PlayAnimation must
    /// activate them again.
    /// </summary>
    static void StopAnimationImpl(Animation[] anims)
    {
        foreach (var a in anims)
        {
            if (a == null)
                continue;

            a.Stop();
            a.gameObject.SetActiveRecursivelySafe(false);
        }
    }

    static IEnumerator DelayedStopAnimations(Animation[] _anims, float _duration)
    {
        yield return new WaitForSeconds(_duration);
        StopAnimationImpl(_anims);
    }

    /// <summary>
    /// Finds the named transform anywhere under the body and returns its T component, or with
    /// _recursive all T components below it including inactive ones; it never returns null, only an
    /// empty array on a miss.
    /// </summary>
    T[] FindObjectsWith<T>(string _func, string _obj_name, bool _recursive) where T : Component
    {
        if (!string.IsNullOrEmpty(_obj_name))
        {
            var t = IgUtils.FindTransform(_obj_name, bodyResources.transform);
            if (t != null)
            {
                T[] arr = null;
                if (_recursive)
                {
                    arr = t.GetComponentsInChildren<T>(true);
                }
                else
                {
                    var c = t.GetComponent<T>();
                    if (c)
                        arr = new T[] { c };
                }

                if (arr != null && arr.Length > 0)
                    return arr;
            }
        }
        return new T[] { };
    }

    // animation event: PlayAudioSource
    public void PlayAudioSource(AnimationEvent animEvent)
    {
        /*dont need skip animEvent*/
        IgAudioSourceControl.PlayAudioSourceImpl(bodyResources.transform, animEvent.animationState, animEvent.stringParameter, animEvent.intParameter, false);
    }

    // animation event: StopAudioSource
    public void StopAudioSource(AnimationEvent animEvent)
    {
        /*dont need skip animEvent*/
        IgAudioSourceControl.StopAudioSourceImpl(bodyResources.transform, animEvent.animationState, animEvent.stringParameter, animEvent.intParameter);
    }

    // animation event: HideObject
    public void HideObject(AnimationEvent animEvent)
    {
        // Only rendering is turned off; the object stays active.
        if (!string.IsNullOrEmpty(animEvent.stringParameter))
        {
            var t = IgUtils.FindTransform(animEvent.stringParameter, bodyResources.transform);
            if (t != null)
                t.gameObject.SetRenderableRecursively(false);
        }
    }

    // animation event: ActivateObject
    public void ActivateObject(AnimationEvent animEvent)
    {
        if (!string.IsNullOrEmpty(animEvent.stringParameter))
        {
            var t = IgUtils.FindTransform(animEvent.stringParameter, bodyResources.transform);
            if (t != null)
                t.gameObject.SetActiveRecursivelySafe(true);

            // A positive float parameter schedules deactivation after that many seconds, and only
            // when the object was found.
            var duration = animEvent.floatParameter;
            if (duration > 0f && t != null)
                StartCoroutine(DelayedDeactivateObject(t.gameObject, duration));
        }
    }

    IEnumerator DelayedDeactivateObject(GameObject go, float duration)
    {
        yield return new WaitForSeconds(duration);
        if (go != null)
            go.SetActiveRecursivelySafe(false);
    }

    // animation event: DeactivateObject
    public void DeactivateObject(AnimationEvent animEvent)
    {
        if (!string.IsNullOrEmpty(animEvent.stringParameter))
        {
            var t = IgUtils.FindTransform(animEvent.stringParameter, bodyResources.transform);
            if (t != null)
                t.gameObject.SetActiveRecursivelySafe(false);
        }
    }

    /// <summary>
    /// Builds a second full copy of the unit under a new "dead_body" child of the unit, freezes it
    /// in idle, swaps shaders and moves the whole copy to the given layer, returning the empty
    /// parent even if the copy could not be built.
    /// </summary>
    public static GameObject CreateDeadModel(IgUnit unit, int layer, Shader replaceShader, Shader shader)
    {
        var deadBodyEmptyParent = new GameObject("dead_body");
        Radical.SetParentRadical(deadBodyEmptyParent, unit.gameObject);

        // The copy's component also references the same unit, and it still gets a shadow because
        // FakeShadowMode returns true.
        var deadBody = IgUnitResources.Create(unit, deadBodyEmptyParent, false);
        if (deadBody != null)
        {
            var deadBodyAnimator = deadBody.GetComponent<IgUnitAnimator>();
            // Idle with no aim side, with special idles locked off, so the copy stays in one pose.
            deadBodyAnimator.ForceState(IgUnitAnimator.State.Idle, IgUnitAnimator.AimSide.None, false);
            deadBodyAnimator.disableSpecialIdle.Lock(deadBody);

            IgUtils.ForeachRecursively(deadBody, delegate (GameObject o)
            {
                var renderers = o.GetComponents<Renderer>();
                if (renderers == null)
                    return;

                foreach (var r in renderers)
                {
                    if (r.materials == null)
                        continue;
                    var isSkin = r is SkinnedMeshRenderer;

                    // Materials using replaceShader, and every material of a skinned mesh
                    // renderer, get the new shader; r.materials hands out per-renderer copies, so
                    // shared material assets keep their shaders.
                    foreach (var m in r.materials)
                        if (m.shader == replaceShader || isSkin)
                            m.shader = shader;
                }
            });
        }

        // The layer is applied to the parent and the whole copy.
        IgUtils.ForeachRecursively(deadBodyEmptyParent, delegate (GameObject o)
        {
            o.layer = layer;
        });

        return deadBodyEmptyParent;
    }

    // BuryBodyImpl
    private void BBImpl()
    {
        if (unit == null)
            return;

        unit.BuryDeadBody(null);
        IgUtils.SetRenderableRecursively(unit.resources.bodyResources, false);
    }

    // animation event: BuryBody
    public void BuryBody(AnimationEvent animEvent)
    {
        // Invoke by method name runs BBImpl after the event's float parameter in seconds.
        Invoke("BBImpl", animEvent.floatParameter);
    }

    // HideBodyImpl
    private void HideBodyImpl()
    {
        if (unit == null)
            return;

        if (unit.resources.bodyResources == null)
            return;

        // Only the first skinned mesh renderer found under the body is turned off.
        var bodySkin = unit.resources.bodyResources.GetComponentInChildren<SkinnedMeshRenderer>();
        if (bodySkin != null)
            bodySkin.renderer.enabled = false;
    }

    // animation event: HideBody
    public void HideBody(AnimationEvent animEvent)
    {
        // Runs HideBodyImpl after the event's float parameter in seconds.
        Invoke("HideBodyImpl", animEvent.floatParameter);
    }

    // animation event: BloodSpot
    public void BloodSpot(AnimationEvent ev)
    {
        if (unit == null)
            return;

        // The shadow fades out whenever this event reaches a unit, whether or not a blood spot
        // follows.
        EnableShadow(false);

        if (unit.needBloodSpot)
            StartCoroutine(CreateBloodSpot());
    }

    public void EnableCollider(bool en)
    {
        if (bodyResources == null)
            return;

        Collider col = bodyResources.GetComponent<Collider>();
        if (col == null)
            return;

        col.enabled = en;
    }

    /// <summary>
    /// Waits for the end of the frame before asking the unit to create its blood spot, and does
    /// nothing when there is no unit.
    /// </summary>
    IEnumerator CreateBloodSpot()
    {
        if (unit == null)
            yield break;

        yield return new WaitForEndOfFrame();
        unit.CreateBloodSpot();
    }

    /// <summary>
    /// Steps the pending show-weapon coroutine each frame and drops it once Process reports it is
    /// done.
    /// </summary>
    void Update()
    {
        if (showWeaponOnStopAnimation != null && !showWeaponOnStopAnimation.Process())
            showWeaponOnStopAnimation = null;
    }

    // loader
    public static void PreloadUnitResources(string statId, GameObject parent)
    {
        string[] ammunitions = null;
        var u = IgPlayerProfile.instance.GetUnitInfo(statId);
        if (u == null)
        {
            ammunitions = IgUtils.ArrayClone(IgDatabase.instance.GetDefaultAmmunition(statId));
        }
        else
        {
            ammunitions = IgUtils.ArrayClone(u.desc.ammunitions);
        }
        PreloadUnitPrefab(ammunitions, IgDatabase.Ammunition.AmmunitionType.BODY, statId + "_body", parent);
        PreloadUnitPrefab(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON, statId + "_weapon", parent);
        PreloadUnitPrefab(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON_SA, statId + "_weapon_sa", parent);
        PreloadUnitPrefab(ammunitions, IgDatabase.Ammunition.AmmunitionType.WEAPON_SB, statId + "_weapon_sb", parent);
    }

    /// <summary>
    /// Every non-empty prefab of the source is handled, not just the first: with a parent each one
    /// is instantiated under it, without a parent it is only loaded.
    /// </summary>
    static void PreloadUnitPrefab(string[] ammunitions, IgDatabase.Ammunition.AmmunitionType at, string name, GameObject parent)
    {
        if (ammunitions == null || ammunitions.Length <= (int)at)
            return;

        var asrc = IgDatabase.instance.FindAmmunitionSource(ammunitions[(int)at]);
        if (asrc == null)
            return;

        var prefabs = asrc.prefabs;
        if (prefabs == null)
            return;

        foreach (var p in prefabs)
        {
            if (!string.IsNullOrEmpty(p))
            {
                if (parent != null)
                    IgUtils.InstantiatePrefab(p, name, parent, true);
                else
                    IgResources.i.Load(p);
            }
        }
    }

    /// <summary>
    /// Starts at 0, so the first NextChangeID returns 1 and beats the 0 used during creation.
    /// </summary>
    private ulong currentChangeId;
    /// <summary>
    /// Pre-increment returns the new value, so ids handed out keep growing.
    /// </summary>
    private ulong NextChangeID() { return ++currentChangeId; }
}
