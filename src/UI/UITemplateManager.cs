/*
 * Builds reusable UI templates and hands out clones of them. On Awake, a UITemplate walks its
 * hierarchy bottom-up. It registers each marked UIComponent in the singleton manager under its
 * GameObject name, deactivates it and moves it under one shared container. Get, Get<T> and
 * GetAsGameObject clone a registered template and record the clone in a per-name list, which
 * RemoveInstance and ClearInstances later destroy. Peek returns the registered original without
 * cloning. Destroying the container runs UITemplateCleanup, which empties both tables, so Get
 * returns null until templates are extracted again.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;

namespace ColossalFramework.UI
{
    public class UITemplateManager : Singleton<UITemplateManager>
    {
        /// <summary>
        /// Keyed by GameObject name. The first template registered under a name wins, and a
        /// different component arriving later under that name only logs a collision.
        /// </summary>
        internal Dictionary<string, UIComponent> m_Templates = new Dictionary<string, UIComponent>();
        /// <summary>
        /// Each clone made by Instantiate is appended under its template name.
        /// RemoveInstanceInternal destroys a clone but leaves its entry in the list, so lists can
        /// hold destroyed components.
        /// </summary>
        private Dictionary<string, List<UIComponent>> m_Instances = new Dictionary<string, List<UIComponent>>();
        /// <summary>
        /// Created lazily by the first ExtractTemplate and used as the parent of every extracted
        /// template.
        /// </summary>
        internal Transform m_Container = null;
        
        internal void ResetTemplates()
        {
            // Only forgets the references; clones that are still alive are not destroyed here.
            m_Templates.Clear();
            m_Instances.Clear();
        }

        public static void RemoveInstance(string name, UIComponent component)
        {
            Singleton<UITemplateManager>.instance.RemoveInstanceInternal(name, component);
        }

        private void RemoveInstanceInternal(string name, UIComponent component)
        {
            List<UIComponent> instList;

            if (m_Instances.TryGetValue(name, out instList))
            {
                for(int i = 0; i < instList.Count; i++)
                {
                    UIComponent c = instList[i];

                    // Unity's overloaded == makes destroyed components compare equal to null, so
                    // stale entries are skipped. Only the first match is destroyed.
                    if (c != null && component == c)
                    {
                        if (c.parent != null)
                        {
                            c.parent.RemoveUIComponent(c);
                        }
                        // Destroy is deferred, so the object still exists until the end of the
                        // current frame.
                        GameObject.Destroy(c.gameObject);
                        break;
                    }
                }
            }
        }

        private void ClearInstancesInternal(string name, bool immediate)
        {
            List<UIComponent> instList;

            if (m_Instances.TryGetValue(name, out instList))
            {
                foreach (var c in instList)
                {
                    if (c != null)
                    {
                        if (c.parent != null)
                            c.parent.RemoveUIComponent(c);

                        // DestroyImmediate removes objects at once. The one-argument
                        // ClearInstances always passes true.
                        if (immediate)
                            GameObject.DestroyImmediate(c.gameObject);
                        else 
                            GameObject.Destroy(c.gameObject);
                    }
                }

                // The list is emptied but its key stays, so later clones of this name append to
                // the same list.
                instList.Clear();
            }
        }

        /// <summary>
        /// Clear all combined instances of a UI template
        /// </summary>
        public static void ClearInstances(string name)
        {
            Singleton<UITemplateManager>.instance.ClearInstancesInternal(name, true);
        }

        /// <summary>
        /// Clear all combined instances of a UI template
        /// </summary>
        /// <param name="immediate">Use immediate destroy (can be unsafe)</param>
        public static void ClearInstances(string name, bool immediate)
        {
            Singleton<UITemplateManager>.instance.ClearInstancesInternal(name, immediate);
        }

        private UIComponent PeekComponent(string name)
        {
            UIComponent template;

            if (m_Templates.TryGetValue(name, out template))
                return template;

            return null;
        }

        private UIComponent Instantiate(string name)
        {
            UIComponent template;

            if (m_Templates.TryGetValue(name, out template))
            {
                // The template was deactivated at extraction, so the clone copies that inactive
                // state.
                UIComponent instance = GameObject.Instantiate(template);
                List<UIComponent> instances;

                if (m_Instances.TryGetValue(name, out instances))
                    instances.Add(instance);
                else
                    m_Instances.Add(name, new List<UIComponent>(1) {instance});

                return instance;
            }

            return null;
        }

        public static GameObject GetAsGameObject(string name)
        {
            UIComponent instance = Singleton<UITemplateManager>.instance.Instantiate(name);

            if (instance != null)
                return instance.gameObject;

            return null;
        }

        public static UIComponent Get(string name)
        {
            return Singleton<UITemplateManager>.instance.Instantiate(name);
        }
        
        /// <summary>
        /// Returns the registered template itself without creating an instance of it
        /// </summary>
        public static UIComponent Peek(string name)
        {
            return Singleton<UITemplateManager>.instance.PeekComponent(name);
        }

        public static T Get<T>(string name) where T : class
        {
            UIComponent instance = Singleton<UITemplateManager>.instance.Instantiate(name);

            if (instance != null)
            {
                // A direct cast is tried first, then GetComponent on the clone's GameObject. If
                // both fail the result is null, though the clone is still recorded.
                T asT = instance as T;

                if (asT != null)
                    return asT;
                else
                    return instance.GetComponent<T>();
            }

            return null;
        }
    }

    public class UITemplateCleanup : MonoBehaviour
    {
        private void OnDestroy()
        {
            // Every extracted template is parented under the GameObject carrying this component,
            // so its destruction resets the manager's tables.
            Singleton<UITemplateManager>.instance.ResetTemplates();
        }
    }

    public class UITemplate : MonoBehaviour
    {
        /// <summary>
        /// Extract this template and disable it
        /// </summary>
        private void ExtractTemplate()
        {
            UITemplateManager instance = Singleton<UITemplateManager>.instance;

            if (instance.m_Container == null)
                instance.m_Container = new GameObject("UITemplates", new Type[] { typeof(UITemplateCleanup) }).transform;
            
            UIComponent template = GetComponent<UIComponent>();

            if (template != null)
            {
                UIComponent previous;

                // Extracting the same component twice is a silent no-op, while a different
                // component with the same name is reported and not registered.
                if (!instance.m_Templates.TryGetValue(name, out previous))
                {
                    instance.m_Templates.Add(name, template);
                    gameObject.SetActive(false);

                    // Reparenting detaches the template from its original hierarchy. The
                    // UITemplate marker is then removed, so clones of the template don't carry it.
                    transform.parent = instance.m_Container;
                    DestroyImmediate(this);
                }
                else if (previous != template)
                {
                    UnityEngine.Debug.LogError("UI Template " + name + " is colliding", gameObject);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("UI Template " + name + " is not an UI element", gameObject);
            }
        }

        /// <summary>
        /// Extract all child UITemplates recursivelly
        /// </summary>
        private void ExtractTemplatesRecursive(Transform parent)
        {
            // I want to go bottom-up
            int childs = parent.childCount;

            // Iterating children in reverse keeps lower indices valid while extracted children are
            // reparented away. Recursing before handling the parent registers nested templates
            // first, so an enclosing template no longer contains them when it is cloned.
            for (int i = childs - 1; i >= 0; i--)
                this.ExtractTemplatesRecursive(parent.GetChild(i));

            UITemplate template = parent.GetComponent<UITemplate>();

            if (template != null)
                template.ExtractTemplate();
        }

        /// <summary>
        /// Find, registry and disable UI templates
        /// </summary>
        private void Awake()
        {
            // The root's own UITemplate, if any, is extracted last, after all its descendants.
            ExtractTemplatesRecursive(transform);
        }
    }
}
