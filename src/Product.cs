using UnityEngine;
using System.Collections.Generic;

public class Product : MonoBehaviour
{
    //
    // Scriptable Properties
    //
    public string ProductName = "None";             // used to identify products when unlocking, etc.
    public int PriceInCents = 199;                  // the price of a single instance of the product, in cents
    public string ProductCode = "12345";            // the barcode value associated with the product

    public float TapRadius = 1.0f;                  // the tap radius is used to determine how many barcodes are created.  

    public Category ProductCategory;


    public CatalogPage CatalogCategory;             // used to group products in application

    public GameObject BarcodePrefabRef;             // prefab reference

    public BarcodePlacementArea[] BarcodePlacementAreas;

    public Material NormalMaterialA;                // Materials to swap between when showing a product for scanning 
    public Material ScanMaterialA;

    public Material NormalMaterialB;                
    public Material ScanMaterialB;

    public GameObject Barcode;                      // the current barcode attached to the product  
    public GameObject CallbackTarget;               // used to get callbacks from the product - Pickup & Scanned
    public Transform LookTransform;

    private List<Renderer> RenderersA = new List<Renderer>();
    private List<Renderer> RenderersB = new List<Renderer>();




    /// <summary>
    /// Sorts child renderers by which normal material they use, so the A and B scan materials can
    /// later be swapped in on the right ones; renderers using any other material are left out of
    /// both lists.
    /// </summary>
    private void Start()
    {
        Renderer[] ren = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in ren)
        {
            if ( r.sharedMaterial == NormalMaterialA )
            {
                RenderersA.Add(r);
            }
            else if ( r.sharedMaterial == NormalMaterialB)
            {
                RenderersB.Add(r);
            }
        }

        Spawned();
    }
        
    //
    // Whenever this product is spawned, a Barcode will be generated and placed on the item
    //
    public void Spawned()
    {
        // Only creates a barcode when none is attached, so a product that comes back from the pool
        // keeps the barcode it already has.
        _GenerateBarcode();

        // re-enable colliders that are disabled upon Pickup

        Collider[] cols = this.gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider c in cols)
        {
            c.enabled = true;
        }

        // Assumes every product carries a PausableRigidBody; without one this throws.
        PausableRigidBody prb = this.gameObject.GetComponent<PausableRigidBody>();
        prb.enabled = true;

        // Restores the scale, which may have been changed while the product was held.
        transform.localScale = Vector3.one;

        // ensure that the scannable product layer and all of its children are the correct layer.
        _changeLayersRecursively(transform, 0);

    }

    public void GenerateBarcodeNow()
    {
        _GenerateBarcode();
    }

    /// <summary>
    /// Only Scannable products get a barcode, placed at a random point in one of the placement
    /// areas and parented to the product so it moves with it.
    /// </summary>
    private void _GenerateBarcode()
    {
        if (ProductCategory == Category.Scannable)
        {
            if (BarcodePlacementAreas == null)
            {
                Debug.LogError("Product has no barcode placement areas!  cannot create barcode!");
                return;
            }
            // Never creates a second barcode; the existing one must be destroyed or nulled first.
            if (Barcode != null) return;

            // An empty placement array passes the null check, and Random.Range(0, 0) then returns
            // 0, so indexing fails.
            BarcodePlacementArea area = BarcodePlacementAreas[Random.Range(0, BarcodePlacementAreas.Length)];

            Vector3 pos;
            Quaternion rot;
            area.GeneratePlacement(out pos, out rot);

            Barcode = Instantiate(BarcodePrefabRef, pos, rot) as GameObject;
            Barcode.transform.parent = this.transform;
        }
    }

    /// <summary>
    /// Turns physics and collision off while the product is held; Spawned is what turns them back
    /// on.
    /// </summary>
    public void Pickup()
    {
        //retrieve the collider(s) and disable them.
        Collider[] cols = this.gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider c in cols)
        {
            c.enabled = false;
        }

        PausableRigidBody prb = this.gameObject.GetComponent<PausableRigidBody>();
        prb.enabled = false;

        //SendMessage should succeed with a config component or script component, otherwise ignore
        if (CallbackTarget != null)
        {
            CallbackTarget.SendMessage("OnProductPickup", SendMessageOptions.DontRequireReceiver);
        }
    }

    //
    // Product is called when it has successfully been scanned
    // 
    public void Scanned()
    {
        // we don't care if no one is listening
        if (CallbackTarget != null)
        {
            CallbackTarget.SendMessage("OnProductScanned", SendMessageOptions.DontRequireReceiver);
        }
    }
    

    public string GetLocalizedName()
    {
        // The name is wrapped in braces to make it a localization key.
        return RensaVel.Localization.LocUtil.Localize("{" + ProductName + "}");
    }

    public enum Category
    {
        Scannable,
        Produce,
    }

    public enum CatalogPage
    {
        Dairy,
        Meat,
        Produce,
        Beverages,
        Grains,
        Condiments,
        CannedGoods,
        Snacks,
        General,

        /// <summary>
        /// COUNT is not a real page; it gives the number of pages before it, so new pages must go
        /// above it.
        /// </summary>
        COUNT,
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
