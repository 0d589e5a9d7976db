/*
 * Builds the credits screen and plays it as one DOTween sequence. Awake turns ordinary credit
 * blocks into header and names rows under this object. Start forces a layout pass, measures the
 * result and queues a set of things: fading SpecialBlock panels from MainCreditBlocks, a linear
 * upward scroll of the whole list, then the LastCreditBlocks panels. Update lets the player skip
 * to the main menu or change the playback speed.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CreditsTextBuilder : MonoBehaviour
{
    public SceneSpawnPoint mainMenuSpawn;
    public SceneLoadGameEvent SceneLoadEvent;
    public float speed = 115;
    public GameObject HeaderTemplate;
    public GameObject NamesTemplate;

    public List<CreditBlock> MainCreditBlocks;

    [System.Serializable]
    public class CreditBlock
    {
        public bool active = true;
        public string headerNoTranslation;
        public LocalizedString header;
        [Multiline]
        public string names;
        public LocalizedString translatedNames;
        public GameObject SpecialBlock;
    }

    public List<CreditBlock> CreditBlocks;
    public List<CreditBlock> LastCreditBlocks;

    Rewired.Player player;

    /// <summary>
    /// A non-empty headerNoTranslation wins unless it starts with "_". In that case, or when it is
    /// empty, the localized header is used, and an empty string if that is unset.
    /// </summary>
    string getHeaderString(int i, List<CreditBlock> blocks)
    {
        if (!string.IsNullOrEmpty(blocks[i].headerNoTranslation) && !blocks[i].headerNoTranslation.StartsWith("_"))
        {
            return blocks[i].headerNoTranslation;
        }
        if (!blocks[i].header.IsEmpty)
        {
            return blocks[i].header.GetLocalizedString();
        }
        return "";
    }

    private void Awake()
    {
        // Inactive blocks are skipped. A block with a SpecialBlock gets no generated rows; its
        // existing panel is moved to the current end, which keeps it in list order among the
        // generated rows.
        for (int i = 0; i < CreditBlocks.Count; i++)
        {
            if (!CreditBlocks[i].active)
            {
                continue;
            }
            if (CreditBlocks[i].SpecialBlock != null)
            {
                CreditBlocks[i].SpecialBlock.GetComponent<RectTransform>().SetAsLastSibling();
                continue;
            }
            var line = Instantiate(HeaderTemplate, transform);
            line.GetComponent<TextMeshProUGUI>().text = getHeaderString(i, CreditBlocks);
            var names = Instantiate(NamesTemplate, transform);
            // The plain names text is the fallback when no localized names are set.
            if (CreditBlocks[i].translatedNames.IsEmpty)
            {
                names.GetComponent<TextMeshProUGUI>().text = CreditBlocks[i].names;
            }
            else
            {
                names.GetComponent<TextMeshProUGUI>().text = CreditBlocks[i].translatedNames.GetLocalizedString();
            }
        }
    }

    DG.Tweening.Sequence movement;

    IEnumerator Start()
    {
        player = Rewired.ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        player.controllers.maps.SetMapsEnabled(true, "UI", "Default");

        // Each enable/disable toggle and yielded frame makes the layout group and size fitter
        // recompute, so the height read below covers every generated row.
        GetComponent<VerticalLayoutGroup>().enabled = false;
        yield return null;
        GetComponent<VerticalLayoutGroup>().enabled = true;
        yield return null;
        GetComponent<VerticalLayoutGroup>().enabled = false;
        yield return null;
        GetComponent<VerticalLayoutGroup>().enabled = true;

        GetComponent<ContentSizeFitter>().enabled = false;
        yield return null;
        GetComponent<ContentSizeFitter>().enabled = true;
        yield return null;

        var height = GetComponent<RectTransform>().rect.height;
        // The scroll covers the content height plus 1200 units. For example, a height of 2000 at
        // speed 115 gives 3200/115 ≈ 27.8s.
        height += 1200;

        yield return null;
        yield return null;

        movement = DOTween.Sequence();
        for (var i = 0; i < MainCreditBlocks.Count; i++)
        {
            AddCreditBlock(movement, i, MainCreditBlocks);
        }

        var time = height / speed;
        // Join starts the scroll at the same point as the last step appended for MainCreditBlocks,
        // which is the final panel's fade-out. With no main panels, it starts at 0.
        movement.Join(GetComponent<RectTransform>().DOAnchorPosY(height, time).SetEase(Ease.Linear));

        // These are appended after the scroll, so they play only once the scroll has finished.
        for (var i = 0; i < LastCreditBlocks.Count; i++)
        {
            AddCreditBlock(movement, i, LastCreditBlocks);
        }

        movement.OnComplete(goToMainMenu);
        movement.Play();
    }

    void AddCreditBlock(Sequence seq, int i, List<CreditBlock> creditBlocks)
    {
        // Only active blocks that have a SpecialBlock are animated. The header goes into child 0
        // and names into child 1, and each is written only when it is non-empty.
        if (!creditBlocks[i].active || creditBlocks[i].SpecialBlock == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(getHeaderString(i, creditBlocks)))
        {
            creditBlocks[i].SpecialBlock.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = getHeaderString(i, creditBlocks);
        }
        if (!string.IsNullOrEmpty(creditBlocks[i].names))
        {
            creditBlocks[i].SpecialBlock.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = creditBlocks[i].names;

        }
        var canvasGroup = creditBlocks[i].SpecialBlock.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        // The first panel gets a 3s lead-in. Each panel then fades in for 0.5s, holds for 3s and
        // fades out for 0.5s, with a 0.1s gap between panels; two panels take 11.1s.
        if (i == 0)
        {
            movement.AppendInterval(3);
        }
        movement.Append(canvasGroup.DOFade(1, 0.5f));
        movement.AppendInterval(3);
        movement.Append(canvasGroup.DOFade(0, 0.5f));
        if (i < creditBlocks.Count - 1)
        {
            movement.AppendInterval(0.1f);
        }
    }

    public void goToMainMenu()
    {
        SceneLoadEvent.Raise(this, DV.Events.EventScope.Scene, new SceneLoad()
        {
            spawnPoint = mainMenuSpawn
        }, gameObject);
    }

    private void Update()
    {
        if (player == null)
        {
            return;
        }
        // Cancel works even before the sequence exists, since it is checked before the null check
        // on movement.
        if (player.GetButtonDown("UICancel"))
        {
            goToMainMenu();
            return;
        }
        if (movement == null)
        {
            return;
        }
        var scroll = player.GetAxis("UIVertical");
        if (Mathf.Abs(scroll) > 0.1f)
        {
            // Pushing up slows playback: 0.5 gives 0.5, and full input gives 0, which stops it.
            // Pushing down speeds it up: -0.5 gives 3, and -1 gives 5. Input within the 0.1 dead
            // zone restores normal speed.
            movement.timeScale = scroll > 0 ? 1 - scroll : 1 - scroll * 4;
        }
        else
        {
            movement.timeScale = 1;
        }
    }
}
