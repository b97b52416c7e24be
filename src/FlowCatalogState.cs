/*
 * Runs the product catalog state. On entry it remembers the previous state for Back and shows the
 * catalog; a coroutine then waits one frame, refreshes the current page and starts spinning the
 * shown products. Pages come from PageOrder and wrap around at both ends. _updatePage is where
 * m_Page changes and where the item slots, title, header color and tab looks are refilled. Tab
 * presses walk the live page one turn at a time toward the chosen page. Exit hides everything and
 * stops all coroutines.
 */
using UnityEngine;
using System.Collections;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;

public class FlowCatalogState : MonoBehaviour
{
    public GameObject CatalogMenuRootRef = null;
    public State UnlockState = null;
    public GameObject ButtonBack = null;
    public GameObject ButtonHome = null;
    private State m_PreviousState = null;

    public Signal BackSignal = null;

    public UITextRect TitleRef = null;
    public CatalogItemUI[] CatalogItems = null;
    public UIButton[] TabButtons = null;
    public UIImageRect TabHeaderRef = null;

    public Product.CatalogPage[] PageOrder = null;
    public UILivePage PageRef = null;

    private State m_State = null;
    /// <summary>
    /// Index into PageOrder and TabButtons. It is not reset on entry, so the catalog reopens on the
    /// page last shown.
    /// </summary>
    private int m_Page = 0;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);

        CatalogMenuRootRef.SetActive(false);
    }

    private bool OnStateUpdate( StateUpdateEvent evnt )
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackSignal.EndState = m_PreviousState;
            BackSignal.ActivateSignal();
        }

        return false;
    }

    private bool OnStateEnter(StateEnterEvent evnt)
    {
        // Enable single input mode
        InputManager manager = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
        manager.SingleInputMode = true;

        m_PreviousState = evnt.mArgs.StartState;
        Fabric.EventManager.Instance.SetParameter("Music/Menu/Timeline", "CurrentMenu", 0.3f, AudioObject.audioObject);

        CatalogMenuRootRef.SetActive(true);

        // Coming from UnlockState shows the Back button; any other origin shows Home instead.
        if (m_PreviousState == UnlockState)
        {
            ButtonHome.SetActive(false);
            ButtonBack.SetActive(true);
        }
        else
        {
            ButtonHome.SetActive(true);
            ButtonBack.SetActive(false);
        }

        StartCoroutine("EnterSequence");

        return false;
    }

    private IEnumerator EnterSequence()
    {
        yield return null;
        
        // A change of zero redraws the current page without moving.
        _updatePage(0);

        StartCoroutine(SpinProducts());
    }

    private bool OnStateExit(StateExitEvent evnt)
    {     
        CatalogMenuRootRef.SetActive(false);
        // This also stops SpinProducts, which otherwise loops forever, and any tab-driven
        // AutomateTurn still running.
        StopAllCoroutines();

        foreach (CatalogItemUI item in CatalogItems)
        {
            item.Hide();
        }
        
        return false;
    }

    public void OnButtonPress(UIButton b)
    {
        GameButton gb = b.GetComponent<GameButton>();

        if (gb.ButtonType == GameButton.ButtonFunction.Back)
        {
            BackSignal.EndState = m_PreviousState;
            BackSignal.ActivateSignal();
        }
        else if (gb.ButtonType == GameButton.ButtonFunction.Catalog_Next)
        {
            _updatePage(1);
        }
        else if (gb.ButtonType == GameButton.ButtonFunction.Catalog_Prev)
        {
            _updatePage(-1);
        }
        else if (gb.ButtonType >= GameButton.ButtonFunction.Catalog_Tab_0)
        {
            int goalPage = gb.ButtonType - GameButton.ButtonFunction.Catalog_Tab_0;
            StopCoroutine("AutomateTurn");
            StartCoroutine("AutomateTurn", goalPage);
        }
    }

    public IEnumerator AutomateTurn(int goalPage)
    {
        while (m_Page != goalPage)
        {
            // Each pass requests one turn toward the goal. m_Page changes only when the page
            // reports the turn through OnPageTurn, so going from page 0 to page 2 takes two turns
            // of +1.
            int change = (int)Mathf.Sign(goalPage - m_Page);
            yield return StartCoroutine(PageRef.AutomateTurn(change));
        }
    }

    public void OnPageTurn( UILivePage page )
    {
        _updatePage(page.TurnDirection);
    }

    public void OnPageTurnCancel( UILivePage page )
    {
        // Moves by the opposite of TurnDirection, undoing the step OnPageTurn makes for that same
        // direction.
        _updatePage(-page.TurnDirection);
    }

    private void _updatePage( int pageChange )
    {
        int page = m_Page;
        page += pageChange;

        // With four pages, -1 from page 0 gives page 3 and +1 from page 3 gives page 0. Any
        // overshoot lands on the last or first page rather than wrapping by the remainder.
        if (page < 0)
        {
            m_Page = PageOrder.Length - 1;
        }
        else if (page >= PageOrder.Length)
        {
            m_Page = 0;
        }
        else
        {
            m_Page = page;
        }
        Fabric.EventManager.Instance.PostEvent("UI/PageTurn");

        Product.CatalogPage currPage = PageOrder[m_Page];
        TitleRef.SetText(LocUtil.Localize("{CATALOG_" + currPage.ToString().ToUpper() + "}"));

        TabHeaderRef.TintColor = TabButtons[m_Page].GetComponent<CatalogTab>().TabColor;
        TabHeaderRef.markDirty(false);

        // cycle through products
        int productIndex = 0;
        // Each slot takes the next prefab after the previous match whose category is this page, so
        // no product fills two slots. For example, with prefabs A, B and C where A and C match,
        // three slots show A, then C, and the third is hidden.
        for (int i = 0; i < CatalogItems.Length; ++i)
        {
            Product product = null;
            for (int j = productIndex; j < ProductSpawner.Instance.ProductPrefabs.Count; ++j)
            {
                GameObject prefab = ProductSpawner.Instance.ProductPrefabs[j];
                Product script = prefab.GetComponent<Product>();
                if (script != null)
                {
                    if (script.CatalogCategory == currPage)
                    {
                        product = script;
                        productIndex = j + 1;
                        break;
                    }
                }
            }

            if (product != null)
            {
                CatalogItems[i].Show(product.ProductName);
            }
            else
            {
                CatalogItems[i].Hide();
            }
        }

        // handle tabs
        for (int t = 0; t < TabButtons.Length; ++t)
        {
            Vector3 pos = TabButtons[t].transform.localPosition;
            // The current tab gets z -1 and a white tint; the others get z -0.5 and a light grey
            // tint.
            pos.z = (t == m_Page) ? -1.0f : -0.5f;
            TabButtons[t].transform.localPosition = pos;

            TabButtons[t].getImageAt(0).TintColor = (t == m_Page) ? Color.white : new Color(0.8f, 0.8f, 0.8f);
            TabButtons[t].getImageAt(0).markDirty(false);
        }
    }

    private IEnumerator SpinProducts()
    {
        while (true)
        {
            foreach (CatalogItemUI item in CatalogItems)
            {
                if (item.ProductViewRef.Product != null)
                {
                    // Products turn 90 degrees a second about their own y axis, and their burst
                    // turns -30 degrees a second about z.
                    item.ProductViewRef.Product.transform.Rotate(new Vector3(0.0f, 90.0f * Time.deltaTime, 0.0f), Space.Self);
                    item.BurstRef.Rotate(new Vector3(0.0f, 0.0f, -30.0f * Time.deltaTime), Space.Self);
                }
            }
            yield return null;
        }
    }
}
