using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps inactive product instances parented under itself so they can be reused instead of
/// instantiated each time.
/// </summary>
public class ProductPool : MonoBehaviour 
{
    // Singleton Local Reference (there should only be one instance in the scene)
    private  static ProductPool m_Instance = null;
    public static ProductPool Instance
    {
        get
        {
            return m_Instance;
        }
    }

	// Use this for initialization
	private void Awake() 
    {
        m_Instance = this;
	}

    private void Start()
    {
        StartCoroutine("PreSpawn");
    }

    /// <summary>
    /// Waits two frames so the ProductSpawner singleton and its prefab list are set before
    /// pre-spawning.
    /// </summary>
    private IEnumerator PreSpawn()
    {
        yield return null;  // wait two frames for awake and start of product switch
        yield return null;  // otherwise the singleton references to products won't be ready

        _preSpawn();
    }


    private List<GameObject> m_Products = new List<GameObject>();


    /// <summary>
    /// Hands out a pooled instance with the given name; if none is spare, instantiates a new one.
    /// Returns null when no prefab has that name.
    /// </summary>
    public GameObject Borrow(string productName)
    {
        // find a product in spare
        GameObject product = null;
        for (int i = 0; i < m_Products.Count; ++i)
        {
            GameObject iter = m_Products[i];
            Product p = iter.GetComponent<Product>();

            if (p != null && p.ProductName == productName)
            {
                product = iter;
                // Removing while iterating is fine here only because the loop breaks right after.
                m_Products.Remove(product);
                product.transform.parent = null;
                product.SetActive(true);
                break;
            }
        }

        // product wasn't found, need to try to spawn one
        if (product == null)
        {
            product = _spawn(productName);
        }

        return product;
    }

    /// <summary>
    /// The caller must not return the same object twice, or it would sit in the list twice and
    /// could be borrowed twice.
    /// </summary>
    public void Return(GameObject product)
    {
        m_Products.Add(product);

        product.transform.parent = this.transform;
        product.transform.localPosition = Vector3.zero;
        product.SetActive(false);
    }

    private void _preSpawn()
    {
        // this is where things should be spawned
        List<GameObject> prefabs = ProductSpawner.Instance.ProductPrefabs;
        for (int i = 0; i < prefabs.Count; ++i)
        {
            GameObject inst = prefabs[i];
            Product p = inst.GetComponent<Product>();

            if (p != null)
            {
                float w = ProductSpawner.Instance.GetProductWeight(p.ProductName);
                // Integer division of the weight: weight 7 gives 2 copies, and weights 0 to 5 give
                // at least 1.
                int numOfCopies = Mathf.Max(1, (int)w / 3);

                for (int j = 0; j < numOfCopies; ++j)
                {
                    Return( _spawn(p.ProductName) );
                }
            }
        }
    }

    /// <summary>
    /// Searches prefabs by name; returns null if no prefab matches.
    /// </summary>
    private GameObject _spawn(string productName)
    {
        GameObject instance = null;
        List<GameObject> instances = ProductSpawner.Instance.ProductPrefabs;
        for (int i = 0; i < instances.Count; ++i)
        {
            GameObject item = instances[i];
            Product p = item.GetComponent<Product>();

            if (p != null && p.ProductName == productName)
            {
                instance = Instantiate(item) as GameObject;
                break;
            }
        }
        
        return instance;
    }
}
