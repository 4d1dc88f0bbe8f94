namespace Galdetor.Service {
	/// <summary>
	/// Is told when a property it registered for is notified.
	/// </summary>
	public interface IPropertyListener {
		void OnPropertyEvent(Property property, object propertyArguments);
	}
}
