// Stand-in for Zenject's MemoryPool<TValue> and BindMemoryPool's binder: Spawn hands out a despawned item or a new
// one made by the factory method given to FromMethod; Despawn takes the item back.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class MemoryPool<TValue>
    {
        readonly Stack<TValue> inactive = new Stack<TValue>();
        internal Func<TValue> Factory;

        public TValue Spawn()
        {
            return inactive.Count > 0 ? inactive.Pop() : Factory();
        }

        public void Despawn(TValue item)
        {
            inactive.Push(item);
        }
    }

    public class MemoryPoolBinder<TItem>
    {
        readonly DiContainer container;
        readonly BindInfo info;

        internal MemoryPoolBinder(DiContainer container, BindInfo info)
        {
            this.container = container;
            this.info = info;
        }

        // The pool (bound once per container) makes its new items with this method.
        public void FromMethod(Func<DiContainer, TItem> method)
        {
            var poolType = info.ContractType;
            info.Method = context =>
            {
                var pool = (MemoryPool<TItem>)container.Instantiate(poolType);
                pool.Factory = () => method(container);
                return pool;
            };
        }
    }
}
