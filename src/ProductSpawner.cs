using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Decides what to spawn and when, using per-difficulty timing curves and weighted spawn lists
/// gated by round time and player level.
/// </summary>
public class ProductSpawner : MonoBehaviour 
{
    [SerializeField]
    public List<GameObject> ProductPrefabs = new List<GameObject>();
    private List<GameObject> m_SpawnList = new List<GameObject>();
    
    // toggles to control the spawn
    public bool RandomOrientation = true;
    public float SecondsPerSpawn = 3.0f;
    public float SpawnSpeedFactor = 1.0f;

    private float m_Timer = 0.0f;
    private float m_Elapsed = 0.0f;
    
    public List<GameObject> SpawnedItems = new List<GameObject>();

    public bool DisableOnStart = true;

    public AnimationCurve SecondsPerSpawn_Easy;
    public AnimationCurve SecondsPerSpawn_Normal;
    public AnimationCurve SecondsPerSpawn_Hard;

    public bool ForceSpawning;
    public GameObject ForceSpawnPrefab;
    private int ForceIndex;


    // Singleton Local Reference (there should only be one instance in the scene)
    private  static ProductSpawner m_Instance = null;
    public static ProductSpawner Instance
    {
        get
        {
            return m_Instance;
        }
    }

    [SerializeField]
    private List<ProductSpawnDetails> m_DetailsEasy = new List<ProductSpawnDetails>();

    [SerializeField]
    private List<ProductSpawnDetails> m_DetailsNormal = new List<ProductSpawnDetails>();

    [SerializeField]
    private List<ProductSpawnDetails> m_DetailsHard = new List<ProductSpawnDetails>();

    /// <summary>
    /// Returns null for any difficulty value not listed here; callers index into the result without
    /// checking.
    /// </summary>
    public List<ProductSpawnDetails> GetSpawnDetailList(GameLogicManager.Difficulty d)
    {
        switch ( d )
        {
            case GameLogicManager.Difficulty.Easy:
                return m_DetailsEasy;

            case GameLogicManager.Difficulty.Normal:
                return m_DetailsNormal;

            case GameLogicManager.Difficulty.Hard:
                return m_DetailsHard;
        }

        return null;
    }

    private bool _listHasProduct(List<ProductSpawnDetails> list, Product p)
    {
        foreach (ProductSpawnDetails d in list)
        {
            if (p.ProductName == d.Name)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps each difficulty's detail list in sync with ProductPrefabs: adds default entries for
    /// new products and drops entries whose product is gone. Runs in OnValidate too, so it edits
    /// serialized lists in the editor.
    /// </summary>
    private void _updateSpawnLists()
    {
        foreach (GameLogicManager.Difficulty d in System.Enum.GetValues(typeof(GameLogicManager.Difficulty)))
        {
            List<ProductSpawnDetails> list = GetSpawnDetailList(d);

            foreach (GameObject ob in ProductPrefabs)
            {
                Product p = ob.GetComponent<Product>();
                if (p != null && !_listHasProduct(list, p))
                {
                    ProductSpawnDetails details = new ProductSpawnDetails();
                    details.Name = p.ProductName;
                    list.Add(details);
                }
            }

            List<ProductSpawnDetails> removals = new List<ProductSpawnDetails>();
            foreach (ProductSpawnDetails d1 in list)
            {
                // look for a matching product name in ProductPrefabs
                bool hasMatch = false;
                foreach (GameObject ob in ProductPrefabs)
                {
                    Product p = ob.GetComponent<Product>();
                    if (p != null && p.ProductName == d1.Name)
                    {
                        hasMatch = true;
                        break;
                    }
                }

                if (!hasMatch)
                {
                    removals.Add(d1);
                }
            }

            foreach (ProductSpawnDetails d2 in removals)
            {
                list.Remove(d2);
            }
        }
    }


    //
    // Utility to DeSpawn and recycle all items that are currently spawned.
    //
    public void Reset()
    {
        // Pooled items go back to the pool, but every Product still in the scene is then
        // destroyed, including inactive-free loose ones not in SpawnedItems.
        m_Timer = 0.0f;
        m_Elapsed = 0.0f;

        foreach (GameObject ob in SpawnedItems)
        {
            ProductPool.Instance.Return(ob);
        }

        SpawnedItems.Clear();

        // let's find all of the current scannables and remove them
        Product[] products = FindObjectsOfType(typeof(Product)) as Product[];

        foreach (Product p in products)
        {
            GameObject.Destroy(p.gameObject);
        }
    }

	// Use this for initialization
	void Start () 
    {
        // The singleton is set in Start rather than Awake, so other objects' Awake must not read
        // Instance.
        m_Instance = this;
        m_Timer = 0.0f;
        m_Elapsed = 0.0f;

        _updateSpawnLists();

        if (DisableOnStart == true)
        {
            this.enabled = false;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_Elapsed += Time.deltaTime;
        m_Timer -= Time.deltaTime;
        if (m_Timer <= 0.0f)
        {
            // The timer is reloaded before spawning, so the wait length reflects the curve at the
            // current elapsed time.
            m_Timer = _calculateSecondsPerSpawn();

            _refreshSpawnList();

            // wait until the app says the time is correct and spawn an object of the appropriate type
            GameObject product = (m_SpawnList.Count > 0) ? m_SpawnList[Random.Range(0, m_SpawnList.Count)] : null;

            if ( ForceSpawning)
            {
                product = ForceSpawnPrefab;

                if ( product == null)
                {
                    // With no forced prefab, cycles through every prefab in order, wrapping back
                    // to the first.
                    product = ProductPrefabs[ForceIndex];
                    ForceIndex ++;

                    if ( ForceIndex >= ProductPrefabs.Count )
                    {
                        ForceIndex = 0;
                    }
                }
            }

            if ( product == null )
            {
                // Nothing may spawn at this moment; the timer is reloaded and the next tick tries again.
                return;
            }

            GameObject instance = ProductPool.Instance.Borrow(product.GetComponent<Product>().ProductName);
            instance.transform.position = this.transform.position;
            instance.transform.rotation = Quaternion.AngleAxis(Random.Range(0.0f, 360.0f), Random.onUnitSphere);
            instance.rigidbody.isKinematic = false;

            instance.GetComponent<Product>().Spawned();

            SpawnedItems.Add(instance);

            ChallengeManager cm = ChallengeManager.Instance;
            if ( cm )
            {
                cm.OnProductSpawned(instance.GetComponent<Product>());
            }
        }
	}

    public void ProductScanned(Product p)
    {
        if (SpawnedItems.Contains(p.gameObject))
        {
            SpawnedItems.Remove(p.gameObject);
        }
    }

    private float _calculateSecondsPerSpawn()
    {
        AnimationCurve curve = null;
        switch (GameLogicManager.Instance.DifficultySetting)
        {
            case GameLogicManager.Difficulty.Easy: curve = SecondsPerSpawn_Easy; break;
            case GameLogicManager.Difficulty.Normal: curve = SecondsPerSpawn_Normal; break;
            case GameLogicManager.Difficulty.Hard: curve = SecondsPerSpawn_Hard; break;
        }

        if (curve != null)
        {
            // Curve value is seconds between spawns; a speed factor of 2 halves it, e.g. curve 3.0
            // gives one spawn every 1.5 s.
            return curve.Evaluate(m_Elapsed) / SpawnSpeedFactor;
        }
        return SecondsPerSpawn/ SpawnSpeedFactor;
    }

    /// <summary>
    /// Builds a list where each prefab appears once per unit of weight, so a uniform random pick is
    /// weighted: weights 3 and 1 give a 75/25 split.
    /// </summary>
    private void _refreshSpawnList()
    {
        // clear the spawn list (it doesn't have to be long, just has to reflect the weights for the different product spawns)
        m_SpawnList.Clear();
        
        int level = ProfileManager.Instance.PlayerLevel;

        // retrieve the list of spawn details based on difficulty setting
        List<ProductSpawnDetails> list = GetSpawnDetailList(GameLogicManager.Instance.DifficultySetting);

        foreach (GameObject ob in ProductPrefabs)
        {
            Product p = ob.GetComponent<Product>();
            foreach (ProductSpawnDetails details in list)
            {
                float startTime = details.StartTime;
                float endTime = details.EndTime;
                int weight = details.Weight;

                // The challenge manager may replace the time window and weight for this product
                // before the checks below.
                if ( ChallengeManager.Instance )
                {
                    ChallengeManager.Instance.ProductSpawnOverrideCheck(details.Name, ref startTime, ref endTime, ref weight);
                }

                // if the type matches the one I want, add it to the spawn list appropriate number of times
                if (p.ProductName == details.Name && m_Elapsed >= startTime && level >= details.AvailableAfter)
                {
                    // Past its end time a product still spawns if it was unlocked at this level or
                    // the one before, i.e. AvailableAfter is level - 1 or higher.
                    if ((m_Elapsed <= endTime) || (details.AvailableAfter >= level-1))
                    {
                        for (int i = 0; i < weight; ++i)
                        {
                            m_SpawnList.Add(ob);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the weight for the current difficulty; 0 when the name is not listed.
    /// </summary>
    public float GetProductWeight(string name)
    {
        // retrieve the list of spawn details based on difficulty setting
        List<ProductSpawnDetails> list = GetSpawnDetailList(GameLogicManager.Instance.DifficultySetting);

        foreach (ProductSpawnDetails details in list)
        {
            if ( details.Name == name )
            {
                return details.Weight;
            }
        }

        return 0.0f;
    }

    public int GetProductUnlockLevel(string name)
    {
        // retrieve the list of spawn details based on difficulty setting
        List<ProductSpawnDetails> list = GetSpawnDetailList(GameLogicManager.Instance.DifficultySetting);

        foreach (ProductSpawnDetails details in list)
        {
            if ( details.Name == name )
            {
                return details.AvailableAfter;
            }
        }

        return 0;
    }

    private void OnValidate()
    {
        _updateSpawnLists();
    }

    /// <summary>
    /// One entry per product per difficulty; times are seconds of elapsed round time.
    /// </summary>
    [System.Serializable]
    public class ProductSpawnDetails
    {
        [SerializeField]
        public string Name = "ERR";
        [SerializeField]
        public int Weight = 1;         // a value that scales the probability to spawn relative to other values
        [SerializeField]
        public float StartTime;        // determines how far into the round this product can be spawned
        [SerializeField]
        public float EndTime = 999.9f; // determines how far into the round this product stops being spawned
        [SerializeField]
        public int AvailableAfter;     // determines what player level a product can be spawned at
    }
}
