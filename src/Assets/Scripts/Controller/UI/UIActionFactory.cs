/*
 * Creates AbstractDo actions through the Zenject container, by type name or by generic type. When
 * the action has a button ID and a highlighter exists, it highlights that button, then activates
 * the action before returning it.
 */
using System;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null)]
public class UIActionFactory {
	[Inject] [NotNull] private DiContainer diContainer;
	[InjectOptional] [CanBeNull] private WelmeraButtonLockerHighlighter highlighter;

	[NotNull]
	public AbstractDo FromTypeString([NotNull]string type) {
		if (type == null) throw new ArgumentNullException(nameof(type));
		
		Type t = Type.GetType(type);
		if (t == null) throw new ArgumentException($"Type not found for name {type}.");

		// Injects itself on demand when it is used before the container has filled its fields.
		if (diContainer == null) this.Inject();
		
		try {
			AbstractDo ret = (AbstractDo) diContainer.Instantiate(t);

			string bid = ret.ButtonID();
			if (bid != null) highlighter?.SetButtonHighlighted(bid,true);

			ret.Activate();
			return ret;
		}
		catch (Exception e) {
			throw new Exception("Error instantiating action of type " + type, e);
		}
	}

	[NotNull]
	public T FromType<T>() where T:AbstractDo {
		T ret = diContainer.Instantiate<T>();
			
		string bid = ret.ButtonID();
		if (bid!=null) highlighter?.SetButtonHighlighted(bid, true);
		
		ret.Activate();
		return ret;
	}
}
