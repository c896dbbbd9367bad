// Stand-in for Phoenix's PropertyObserver: runs the handler registered for a property of the source whenever the
// source raises PropertyChanged for it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Pelco.Phoenix.Common.Util
{
    public class PropertyObserver<TSource> where TSource : INotifyPropertyChanged
    {
        private readonly Dictionary<string, Action<TSource>> _handlers = new Dictionary<string, Action<TSource>>();

        public PropertyObserver(TSource source)
        {
            source.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != null && _handlers.TryGetValue(e.PropertyName, out var handler)) handler(source);
            };
        }

        public PropertyObserver<TSource> RegisterHandler(Expression<Func<TSource, object>> property, Action<TSource> handler)
        {
            var body = property.Body is UnaryExpression convert ? convert.Operand : property.Body;
            _handlers[((MemberExpression) body).Member.Name] = handler;
            return this;
        }
    }
}
