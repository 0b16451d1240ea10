// The start: the collection screen's objects, which Unity keeps in the main scene: the
// CollectionController with its stack locations, its two pagers (stacks, and the open stack's
// caps) with their page slots, the stack counters, the page dots, the buttons and texts of an
// open stack, and the scene objects it and its stacks read (tier logos, background, dark screen).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Collection
    {
        // The table under the Collection camera spot, and four stack locations on it, as in the
        // code's examples.
        private static readonly Vector3 Table = new Vector3(-40f, 0f, 0f);
        private static readonly Vector3[] Locations =
        {
            new Vector3(-3f, 0f, 2f), new Vector3(3f, 0f, 2f), new Vector3(-3f, 0f, -2f), new Vector3(3f, 0f, -2f)
        };

        // One tier logo sprite per page, blank: there is no art.
        private const int PageCount = 10;

        public static void Build(Transform root, Dictionary<string, GameObject> prefabs)
        {
            CollectionController collection = Child<CollectionController>(root, "CollectionController");
            collection.transform.position = Table;
            collection.StackLocations = Locations.Select((position, i) => Point(collection.transform, "StackLocation" + i, position)).ToArray();
            collection.OpenStackPosition = Point(collection.transform, "OpenStackPosition", new Vector3(0f, 2f, 0f));
            collection.stackPageController = Pager(collection.transform, "StackPageController");
            collection.capPageController = Pager(collection.transform, "CapPageController");

            collection.PogStackPrefab = prefabs["PogStack"].GetComponent<PogStack>();
            collection.ComingSoonTextPrefab = prefabs["ComingSoonText"];
            collection.UnlockTierPrefab = prefabs["UnlockTier"].GetComponent<NewTierController>();
            collection.TierLogoPrefab = prefabs["TierLogo"];

            // The counters over the stacks.
            collection.StacksUI = Panel(collection.transform, "StacksUI").gameObject;
            collection.PogStacksUI = Locations.Select((position, i) => Child<PogStackUI>(collection.StacksUI.transform, "PogStackUI" + i)).ToArray();

            // The page dots: the indicator clones the first one for each page.
            collection.DotsIndicator = Child<PageIndicator>(collection.transform, "DotsIndicator");
            Button dot = Child<Button>(collection.DotsIndicator.transform, "Dot");
            dot.gameObject.AddComponent<Animator>();
            collection.DotsIndicator.Dots = new List<Transform> { dot.transform };

            // An open stack's buttons and cap texts, hidden until a stack opens.
            collection.EquipButton = Hidden<Button>(collection.transform, "EquipButton").gameObject;
            collection.CloseButton = Hidden<Button>(collection.transform, "CloseButton").gameObject;
            collection.UnlockSlammerButton = Hidden<Button>(collection.transform, "UnlockSlammerButton").gameObject;
            collection.CapNameText = CapText(collection.transform, "CapNameText");
            collection.CapCreditText = CapText(collection.transform, "CapCreditText");

            Child<TierUIController>(root, "TierUIController").TierLogoImages = new Sprite[PageCount];
            Child<MeshRenderer>(collection.transform, "CollectionBackground").gameObject.AddComponent<CollectionBackgroundController>();
            // Found by tag by each stack (CapsStackController).
            Child<Image>(collection.transform, "DarkScreen").gameObject.tagValue = "DarkScreen";
            Panel(collection.transform, "CollectionCapsUI").gameObject.tagValue = "CollectionCapsUI";
        }

        // A pager with its three page slots.
        private static PageController Pager(Transform parent, string name)
        {
            PageController pager = Child<PageController>(parent, name);
            pager.Pages = Enumerable.Range(0, 3).Select(i => Panel(pager.transform, "Page" + i)).ToArray();
            return pager;
        }

        private static Transform Point(Transform parent, string name, Vector3 localPosition)
        {
            Transform point = Panel(parent, name);
            point.localPosition = localPosition;
            return point;
        }

        private static Text CapText(Transform parent, string name)
        {
            Text text = Child<Text>(parent, name);
            text.gameObject.AddComponent<Animator>();
            return text;
        }

        private static T Hidden<T>(Transform parent, string name) where T : Component
        {
            T component = Child<T>(parent, name);
            component.gameObject.SetActive(false);
            return component;
        }

        private static RectTransform Panel(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
