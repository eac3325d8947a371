// The summit panel of Session Selector: SummitSelector lists the GPX climbs as cards (name,
// profile chart, average grade on a coloured back, distance, ascent); a card opens Summit Session.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static partial void SummitSelectorIn(GameObject summitPanel)
        {
            var selector = summitPanel.AddComponent<SummitSelector>();
            selector.contentTransform = Obj("Climbs", summitPanel.transform).transform;
            selector.offlineContentTransform = Obj("OfflineClimbs", summitPanel.transform).transform;

            GameObject card = Prefab("GpxCard");
            card.AddComponent<Image>();
            Text("Name", card.transform);
            Obj("Chart", card.transform).AddComponent<Image>();
            Transform second = Obj("Second", card.transform).transform;
            Transform typeCard = Obj("TypeCard", second).transform;
            Obj("back", typeCard).AddComponent<Image>();
            Text("Type", typeCard);
            Text("Distance", second);
            Text("Deniv", second);
            card.AddComponent<Button>();
            selector.gpxCardPrefab = card;
        }
    }
}
