// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a tree of elements kept in memory, read from UXML, never drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex,
        None
    }

    public record StyleColor(Color value);

    public class Style
    {
        public StyleColor backgroundColor;
        public DisplayStyle display;
    }

    public class ClickEvent
    {
    }

    public delegate void EventCallback<in T>(T evt);

    public class VisualElement
    {
        public string name;
        public readonly Style style = new Style();
        public VisualElement parent { get; private set; }
        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private readonly List<string> m_Classes = new List<string>();
        private readonly List<Delegate> m_Callbacks = new List<Delegate>();

        public void Add(VisualElement child)
        {
            // Unlike UI Toolkit, adding does not first take the child out of a previous parent's
            // children.
            child.parent = this;
            m_Children.Add(child);
        }

        public void Clear()
        {
            m_Children.Clear();
        }

        public IEnumerable<VisualElement> Children()
        {
            return m_Children;
        }

        public void AddToClassList(string className)
        {
            m_Classes.Add(className);
        }

        public IEnumerable<string> GetClasses()
        {
            return m_Classes;
        }

        public void SendToBack()
        {
            parent.m_Children.Remove(this);
            parent.m_Children.Insert(0, this);
        }

        public void RegisterCallback<T>(EventCallback<T> callback)
        {
            m_Callbacks.Add(callback);
        }

        public void SendEvent<T>(T evt)
        {
            // Calls only this element's own callbacks for that event type, at once and with no
            // propagation, unlike UI Toolkit, which dispatches through the panel.
            foreach (EventCallback<T> callback in m_Callbacks.OfType<EventCallback<T>>().ToList())
            {
                callback(evt);
            }
        }

        public T Q<T>(string name) where T : VisualElement
        {
            return Descendants().OfType<T>().FirstOrDefault(element => element.name == name);
        }

        public VisualElement Q(string name)
        {
            return Q<VisualElement>(name);
        }

        private IEnumerable<VisualElement> Descendants()
        {
            return m_Children.SelectMany(child => child.Descendants().Prepend(child));
        }
    }

    public class TextElement : VisualElement
    {
        public string text;
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
    }

    public class UIDocument : MonoBehaviour
    {
        public string visualTreeAsset;
        private VisualElement m_Root;

        public VisualElement rootVisualElement => m_Root ??= Read(XElement.Load(visualTreeAsset));

        private static VisualElement Read(XElement xml)
        {
            // Only Button and Label tags and the name and text attributes are read; class and
            // style attributes are ignored, unlike Unity's UXML loading.
            VisualElement element = xml.Name.LocalName switch
            {
                "Button" => new Button(),
                "Label" => new Label(),
                _ => new VisualElement()
            };
            element.name = (string)xml.Attribute("name");
            if (element is TextElement textElement)
            {
                textElement.text = (string)xml.Attribute("text");
            }
            foreach (XElement child in xml.Elements())
            {
                element.Add(Read(child));
            }
            return element;
        }
    }
}
