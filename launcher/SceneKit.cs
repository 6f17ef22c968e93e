// What the scene builders share: GameObjects with components, and the UI pieces that the game's scenes are made
// of (panels, texts, the game's WelmeraButton, page selectors), set up as Unity's scene files would set them.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Launcher
{
    internal static class SceneKit
    {
        public static GameObject Object(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Object(string name, Vector3 position, Transform parent = null)
        {
            var go = Object(name, parent);
            go.transform.position = position;
            return go;
        }

        public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

        public static GameObject Inactive(this GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        // The scene's SceneContext with its installer on the same GameObject (SceneContext finds it there).
        public static void Context<TInstaller>() where TInstaller : MonoInstaller
        {
            var go = Object("SceneContext");
            go.Add<SceneContext>();
            go.Add<TInstaller>();
        }

        public static void EventSystem() => Object("EventSystem").Add<EventSystem>();

        // The canvas named "Canvas" that the game's code looks up, scaling with the screen as the game's scenes do.
        public static Transform Canvas(string name = "Canvas")
        {
            var go = Rect(name, null);
            go.Add<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = go.Add<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            go.Add<GraphicRaycaster>();
            return go.transform;
        }

        public static GameObject Rect(string name, Transform parent)
        {
            var go = Object(name, parent);
            go.Add<RectTransform>();
            return go;
        }

        public static GameObject Panel(string name, Transform parent, bool vertical = true)
        {
            var go = Rect(name, parent);
            go.Add<Image>();
            if (vertical) go.Add<VerticalLayoutGroup>();
            return go;
        }

        // A full-screen group that fades (loading screens, fade-outs).
        public static CanvasGroup Group(string name, Transform parent)
        {
            var go = Rect(name, parent);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            go.Add<Image>().color = Color.black;
            return go.Add<CanvasGroup>();
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var tmp = Rect(name, parent).Add<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        // A button as the game's scenes hold them: the game's WelmeraButton with an icon and a label, calling
        // onClick (the scene's persistent listener).
        public static WelmeraButton Button(string name, Transform parent, string label, UnityAction onClick = null)
        {
            var go = Rect(name, parent);
            go.Add<Image>();
            Rect("Icon", go.transform).Add<RawImage>();
            Text("Text", go.transform, label);
            var button = go.Add<WelmeraButton>();
            if (onClick != null)
            {
                button.onClicked.AddListener(onClick);
                button.hasAction = true;
            }
            return button;
        }

        // The game's page selector: arrows left and right and the page text.
        public static PageSelectionController Pages(string name, Transform parent)
        {
            var go = Rect(name, parent);
            var pages = go.Add<PageSelectionController>();
            pages.LeftButton = Button("Left", go.transform, "<");
            pages.RightButton = Button("Right", go.transform, ">");
            pages.Text = Text("Page", go.transform);
            return pages;
        }

        // Objects that the scene refers to as prefabs (Unity keeps them as assets): kept under an inactive
        // holder so that they never wake; the game clones them.
        public static Transform Prefabs()
        {
            return Object("Prefabs").Inactive().transform;
        }
    }
}
