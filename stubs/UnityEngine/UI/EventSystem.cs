// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour and the EventSystem's selection.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }

    /// <summary>current is the first enabled EventSystem. Selecting tells the old and new Selectables (deselect, then select).</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> etkin = new List<EventSystem>();
        GameObject secili;

        public static EventSystem current => etkin.Count > 0 ? etkin[0] : null;
        public GameObject currentSelectedGameObject => secili;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (secili == selected) return;
            var eski = secili ? secili.GetComponent<Selectable>() : null;
            if (eski) eski.SecimDegisti(false);
            secili = selected;
            var yeni = selected ? selected.GetComponent<Selectable>() : null;
            if (yeni) yeni.SecimDegisti(true);
        }

        protected override void OnEnable() { etkin.Add(this); }
        protected override void OnDisable() { etkin.Remove(this); }
    }
}
