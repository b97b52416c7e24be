/*
 * Shows one still display copy of a named product under the first child of this object, framed by
 * the camera found inside that child. Show clones the prefab with the matching ProductName from
 * ProductSpawner.Instance.ProductPrefabs, turns it and gives it a barcode. It then removes the
 * copy's Product and physics components and moves it to the MyLayerName layer. Each Show and each
 * Hide destroys the previous copy first. Awake must have run before Show, since it sets m_Root and
 * m_Camera.
 */
using UnityEngine;

public class ProductView : MonoBehaviour 
{
    private GameObject m_Root;
    private GameObject m_Product;
    private Camera m_Camera;
    public string MyLayerName = "ProductView";

    // Singleton Local Reference (there should only be one instance in the scene)
    private  static ProductView m_Instance = null;
    public static ProductView Instance
    {
        get
        {
            return m_Instance;
        }
    }

	// Use this for initialization
	void Awake() 
    {
        m_Instance = this;
        m_Root = transform.GetChild(0).gameObject;
        m_Camera = m_Root.GetComponentInChildren<Camera>();
	}

    /// <summary>
    /// Keeps the last shown product's localized name; neither Hide nor a Show that finds no
    /// matching prefab clears it.
    /// </summary>
    string m_ProductLocalizedName = string.Empty;

    public void Show(string productName)
    {
        _cleanupProduct();

        for (int i = 0; i < ProductSpawner.Instance.ProductPrefabs.Count; ++i)
        {
            GameObject inst = ProductSpawner.Instance.ProductPrefabs[i];
            Product p = inst.GetComponent<Product>();

            if (p != null && p.ProductName == productName)
            {
                m_Product = Instantiate(inst) as GameObject;
                m_Product.transform.parent = m_Root.transform;
                m_Product.transform.localPosition = Vector3.zero;

                p = m_Product.GetComponent<Product>();
                m_ProductLocalizedName = p.GetLocalizedName();

                float tapRadius = p.TapRadius;

                Quaternion finalRotation = Quaternion.identity;
                // The inverse maps the LookTransform's world back direction onto +Z. It is
                // assigned outright, so it replaces the copy's rotation instead of composing with
                // it. With no LookTransform the copy gets identity.
                if (p.LookTransform)
                {
                    Quaternion lookBackRotation = Quaternion.LookRotation( p.LookTransform.TransformDirection( Vector3.back ) );
                    finalRotation = Quaternion.Inverse( lookBackRotation );
                }
                
                m_Product.transform.rotation = finalRotation;


                // The barcode is placed while the copy still has its Product component, which is
                // destroyed right after.
                p.GenerateBarcodeNow();

                if (p != null)
                {
                    GameObject.Destroy(p);
                }

                PausableRigidBody rb = m_Product.GetComponent<PausableRigidBody>();
                if (rb)
                {
                    GameObject.Destroy(rb);
                }

                if (m_Product.rigidbody)
                {
                    GameObject.Destroy(m_Product.rigidbody);
                }

                int layer = LayerMask.NameToLayer(MyLayerName);
                _changeLayersRecursively(m_Product.transform, layer);

                // Moves the camera back by the tap radius: a radius of 1 gives z = -1 - 2 = -3,
                // and a radius of 0.5 gives -2.
                m_Camera.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f - (tapRadius*2.0f) );

                break;
            }
        }

        // The root is shown even when no prefab matched, and then it holds no product.
        m_Root.SetActive(true);
    }

    public void Hide()
    {
        _cleanupProduct();
        m_Root.SetActive(false);
    }

    public GameObject Product
    {
        get
        {
            return m_Product;
        }
    }

    public string LocalizedProductName
    {
        get
        {
            return m_ProductLocalizedName;
        }
    }

    private void _cleanupProduct()
    {
        if (m_Product != null)
        {
            GameObject.Destroy(m_Product);
            m_Product = null;
        }
    }

    //
    // Changes the layers of all children recursively, including the parent
    //
    void _changeLayersRecursively(Transform trans, int l)
    {
        trans.gameObject.layer = l;

        foreach (Transform t in trans)
        {
            _changeLayersRecursively(t, l);
        }
    }
}
