namespace RensaVel.CoreUnitySystems.Utility.Collections
{
	/// <summary>
	/// An element of a PriorityLinkedList together with the priority it was added with.
	/// </summary>
	public class ElementPriorityPair<T>
	{
		private T mElement;
		private int mPriority;

		public ElementPriorityPair(T element, int priority)
		{
			mElement = element;
			mPriority = priority;
		}

		public T Element
		{
			get { return mElement; }
		}

		public int Priority
		{
			get { return mPriority; }
		}
	}
}
