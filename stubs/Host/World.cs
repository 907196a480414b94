// The game's part for the example host and the tests: a small city (controllers, vanilla disks and
// their shops, rooms, a player, citizens with ragdolls) and the game's start.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class World
    {
        public static Citizen Witness, Target, Other;

        private static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>Builds the city and plays the game's start: Toolbox.Start, then the city load.</summary>
        public static void Start()
        {
            Build();
            Toolbox.Instance.Start();
            InteriorCreator.Instance.StartLoading();
        }

        /// <summary>A new city; the last one's game objects and shops are destroyed, the loader's are kept.</summary>
        public static void Build()
        {
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go.name != "BepInEx_Manager") Object.Destroy(go);
            foreach (var menu in Resources.FindObjectsOfTypeAll<MenuPreset>()) Object.Destroy(menu);
            Toolbox.Instance = Make<Toolbox>("Toolbox");
            GameplayControls.Instance = Make<GameplayControls>("GameplayControls");
            SessionData.Instance = Make<SessionData>("SessionData");
            GameplayController.Instance = Make<GameplayController>("GameplayController");
            CityData.Instance = Make<CityData>("CityData");
            InteriorCreator.Instance = Make<InteriorCreator>("InteriorCreator");
            CitizenBehaviour.Instance = Make<CitizenBehaviour>("CitizenBehaviour");
            InteractionController.Instance = Make<InteractionController>("InteractionController");
            InputController.Instance = Make<InputController>("InputController");
            UpgradesController.Instance = Make<UpgradesController>("UpgradesController");
            UpgradeEffectController.Instance = Make<UpgradeEffectController>("UpgradeEffectController");
            CasePanelController.Instance = Make<CasePanelController>("CasePanelController");
            AudioController.Instance = Make<AudioController>("AudioController");
            DialogController.Instance = Make<DialogController>("DialogController");
            BioScreenController.Instance = Make<BioScreenController>("BioScreen");
            BioScreenController.Instance.itemsParentRect = Make<RectTransform>("Items");
            // In Unity, RectTransform.rect can only be read. In this stub it is set directly to
            // give the items area a size of 400 by 300.
            BioScreenController.Instance.itemsParentRect.rect = new Rect(0, 0, 400, 300);

            var fpc = FirstPersonItemController.Instance = Make<FirstPersonItemController>("FirstPersonItems");
            fpc.slots.Add(new FirstPersonItemController.InventorySlot { isStatic = FirstPersonItemController.InventorySlot.StaticSlot.Fists });
            fpc.SetSlotSize(GameplayControls.Instance.defaultInventorySlots);

            // The vanilla disks: one whose three branches pay per discovery, and another.
            var urbex = new SyncDiskPreset
            {
                name = "Urbex", price = 900,
                mainEffect1 = SyncDiskPreset.Effect.MoneyForBlueprints, mainEffect1Value = 50, mainEffect1Name = "Blueprint bounty",
                mainEffect2 = SyncDiskPreset.Effect.MoneyForAddresses, mainEffect2Value = 40, mainEffect2Name = "Address bounty",
                mainEffect3 = SyncDiskPreset.Effect.MoneyForPasscodes, mainEffect3Value = 30, mainEffect3Name = "Passcode bounty",
            };
            Branch(urbex.option1UpgradeEffects, urbex.option1UpgradeValues, SyncDiskPreset.UpgradeEffect.MoneyForBlueprints);
            Branch(urbex.option2UpgradeEffects, urbex.option2UpgradeValues, SyncDiskPreset.UpgradeEffect.MoneyForAddresses);
            Branch(urbex.option3UpgradeEffects, urbex.option3UpgradeValues, SyncDiskPreset.UpgradeEffect.MoneyForPasscodes);
            var lockpicker = new SyncDiskPreset { name = "Lockpicker", price = 500, mainEffect1 = SyncDiskPreset.Effect.fasterLockpicking, mainEffect1Value = 0.5f };
            Toolbox.Instance.allSyncDisks.Add(urbex);
            Toolbox.Instance.allSyncDisks.Add(lockpicker);
            var clinic = new MenuPreset { name = "SyncClinic" };
            clinic.syncDisks.Add(urbex);
            clinic.syncDisks.Add(lockpicker);
            var trader = new MenuPreset { name = "BlackMarketTrader" };
            trader.syncDisks.Add(lockpicker);
            // Item presets are assets, loaded once per launch.
            if (Resources.FindObjectsOfTypeAll<RetailItemPreset>().Length == 0)
            {
                new RetailItemPreset { name = "Coffee", hydration = 0.2f, alertness = 0.3f, energy = -0.05f };
                new RetailItemPreset { name = "Sandwich", nourishment = 0.4f };
            }

            var city = CityData.Instance;
            city.cityName = "Standin";
            city.seed = "1234";
            for (int i = 0; i < 5; i++) city.roomDirectory.Add(new NewRoom { explorationLevel = i < 3 ? 1 : 0 });
            for (int i = 0; i < 3; i++)
                GameplayController.Instance.factList.Add(new Fact { isFound = i < 2, preset = new FactPreset { name = "LivesAt" } });
            GameplayController.Instance.acquiredPasscodes.Add("1234");

            // The floor everyone stands on.
            var floor = Make<Collider>("Floor");
            floor.size = new Vector3(100f, 1f, 100f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            var player = Player.Instance = Make<Player>("Player");
            player.isPlayer = true;
            player.humanID = 1;
            player.fps = player.gameObject.AddComponent<FirstPersonController>();
            var cam = Make<Camera>("Camera");
            cam.transform.SetParent(player.transform);

            var office = new NewAddress { building = Make<NewBuilding>("Tower") };
            Witness = AddCitizen(2, "Wanda", "Hale", new Vector3(3f, 0f, 0f));
            Target = AddCitizen(3, "Tom", "Reed", new Vector3(6f, 0f, 0f));
            Other = AddCitizen(4, "Otto", "Marsh", new Vector3(9f, 0f, 0f));
            Target.job = new Occupation { employer = new Company { address = office } };
            Target.descriptors.facialFeatures.Add(new Descriptors.FacialFeaturesSetting { feature = Descriptors.FacialFeature.Beard });

            var active = new Case { name = "Murder at the Tower" };
            CasePanelController.Instance.activeCases.Add(active);
            CasePanelController.Instance.activeCase = active;
        }

        private static void Branch(Il2CppSystem.Collections.Generic.List<SyncDiskPreset.UpgradeEffect> effects,
            Il2CppSystem.Collections.Generic.List<float> values, SyncDiskPreset.UpgradeEffect effect)
        {
            foreach (var v in new[] { 25f, 25f, 50f })
            {
                effects.Add(effect);
                values.Add(v);
            }
        }

        /// <summary>A citizen with an interactable, an AI and a ragdoll of three parts.</summary>
        public static Citizen AddCitizen(int id, string first, string sur, Vector3 at)
        {
            var c = Make<Citizen>(first + " " + sur);
            c.humanID = id;
            c.firstName = first;
            c.surName = sur;
            c.transform.position = at;
            c.ai = c.gameObject.AddComponent<NewAIController>();
            c.ai.human = c;
            c.home = new NewAddress();
            var drag = new InteractablePreset.InteractionAction { interactionName = "Drag", defaultKey = InteractablePreset.InteractionKey.Primary };
            var talk = new InteractablePreset.InteractionAction { interactionName = "Talk", defaultKey = InteractablePreset.InteractionKey.Secondary };
            var preset = new InteractablePreset { name = "Citizen" };
            preset.actions.Add(talk);
            c.interactable = new Interactable { id = 100 + id, isActor = c, preset = preset };
            preset.actions.Add(drag);
            CityData.Instance.interactableDirectory.Add(c.interactable);
            CityData.Instance.citizenDirectory.Add(c);
            foreach (var (part, y) in new[] { ("Hips", 1f), ("Chest", 1.4f), ("Head", 1.7f) })
            {
                var go = new GameObject(part);
                go.transform.SetParent(c.transform);
                go.transform.position = at + Vector3.up * y;
                go.layer = LayerMask.NameToLayer("Citizens");
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<Collider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            }
            return c;
        }

        /// <summary>The two know each other this well.</summary>
        public static void Know(Human a, Human b, float known)
        {
            var acq = new Acquaintance { from = a, with = b, known = known };
            a.acquaintances.Add(acq);
            b.acquaintances.Add(acq);
        }

        /// <summary>The player picks up a body part of the citizen to drag.</summary>
        public static RigidbodyDragObject Drag(Citizen c)
        {
            var drag = new RigidbodyDragObject { dragIsActive = true, ai = c.ai, targetRigidbody = c.GetComponentsInChildren<Rigidbody>()[0] };
            InteractionController.Instance.currentlyDragging = drag;
            return drag;
        }

        public static UpgradesController.Upgrades Install(string name, int option = 1)
        {
            foreach (var d in Toolbox.Instance.allSyncDisks)
                if (d.name == name || d.name.EndsWith("_" + name)) return UpgradesController.Instance.InstallSyncDisk(d, option);
            throw new KeyNotFoundException(name);
        }
    }
}
