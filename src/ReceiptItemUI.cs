/*
 * Holds the four text fields of one receipt line: name, count, unit price and total.
 */
using UnityEngine;

public class ReceiptItemUI : MonoBehaviour {

    public UITextRect NameRef;
    public UITextRect CountRef;
    public UITextRect IndividualPriceRef;
    public UITextRect TotalPriceRef;
}
