// Stand-in for Zenject's Lazy<T>: an injected handle whose Value is resolved from the container on first use.
namespace Zenject
{
    public class Lazy<T>
    {
        InjectContext context;
        T value;
        bool resolved;

        internal Lazy(InjectContext context)
        {
            this.context = context;
        }

        public T Value
        {
            get
            {
                if (!resolved)
                {
                    var found = context.Container.Resolve(context);
                    value = found == null ? default : (T)found;
                    resolved = true;
                    context = null;
                }
                return value;
            }
        }
    }
}
