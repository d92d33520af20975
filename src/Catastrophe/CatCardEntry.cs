using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A cat card shown on its own, for an owned cat (CatInstance) or for a cat the player may
    /// get (CatData). Its arrows page to the next or previous cat of the list it was opened from.
    /// While open it reports favouriting (FAVORITED) and merging (MERGED) of the cat, with its id.
    /// </summary>
    public class CatCardEntry : UIPopupBase, IEventListener
    {
        public const string FAVORITED = "catCardEntryFavorited";
        public const string MERGED = "catCardEntryMerged";

        [SerializeField] protected GameObject catCardPrefab;
        [SerializeField] protected GameObject container;
        [SerializeField] protected List<GameObject> extraPieces = new List<GameObject>();
        [SerializeField] protected List<GameObject> arrows = new List<GameObject>();

        protected CatCard catCard;
        protected CatInstance instance;

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            instance = args[0] as CatInstance ?? new CatInstance((CatData)args[0]);

            GameObject card = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, container.transform);
            catCard = card.GetComponent<CatCard>();
            catCard.Initialize(instance, null, 1, new List<GamePhase> { GamePhase.CatCard }, CatSlotID.Null);

            KoEvents.RegisterEventListener(CatCard.CAT_FAVOURITED, this, ReportFavorite);
            KoEvents.RegisterEventListener(CatCard.CAT_UNFAVOURITED, this, ReportFavorite);
            KoEvents.RegisterEventListener("CatsFused", this, epi =>
            {
                CatInstance merged = epi.GetParameter<CatInstance>(0, null);
                if (merged != null)
                {
                    KoEvents.DispatchEvent(MERGED, merged.data.actorID);
                }
            });
        }

        public override void OnTerminate()
        {
            KoEvents.RemoveListener(this);
            base.OnTerminate();
        }

        void ReportFavorite(EventParamsInfo epi)
        {
            KoEvents.DispatchEvent(FAVORITED, epi.GetParameter(0, ActorID.Null));
        }

        /// <summary>
        /// Hides the parts that only make sense for an owned cat.
        /// </summary>
        public void HideExtraPieces()
        {
            extraPieces.ForEach(piece => piece.SetActive(false));
        }

        public void TurnOffArrows(bool off)
        {
            arrows.ForEach(arrow => arrow.SetActive(!off));
        }

        public void ClickNext()
        {
            Close();
            KoEvents.DispatchEvent(ShopGatchaEntry.NEXT_ENTRY, instance.data.actorID);
        }

        public void ClickPrevious()
        {
            Close();
            KoEvents.DispatchEvent(ShopGatchaEntry.PREV_ENTRY, instance.data.actorID);
        }
    }
}
