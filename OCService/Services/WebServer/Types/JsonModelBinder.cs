/*
 * Binds a model from request values one property at a time. It creates the model with its
 * parameterless constructor and looks up each property under its JsonProperty name, or its own
 * name if it has none. The raw string is converted with a converter chosen by the property's exact
 * type from a fixed table. Missing, empty or unparseable values leave the property at its default,
 * and binding always reports success.
 */
using NLog;
using Newtonsoft.Json;
using OCCommon.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;

namespace OCService.Services.WebServer.Types
{
    public class JsonModelBinder : IModelBinder
    {
        #region Privates

        /// <summary>
        /// Maps each property type to a converter that returns null when the string cannot be used.
        /// Types not listed here cannot be bound.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, object>> _switch;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Interface

        #region BindModel

        /// <inheritdoc />
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            // Requires a public parameterless constructor. Without one, this throws before any
            // property is bound.
            var obj = Activator.CreateInstance(bindingContext.ModelType);

            foreach (var keypair in bindingContext.PropertyMetadata)
            {
                try
                {
                    // The request key follows the JSON name. For example, [JsonProperty("start")]
                    // on a property named Start makes the binder look for "start".
                    var attr = bindingContext
                        .ModelType
                        .GetProperty(keypair.Key)
                        .GetCustomAttributes(false)
                        .OfType<JsonPropertyAttribute>()
                        .FirstOrDefault();

                    var key = attr?.PropertyName ?? keypair.Key;

                    // Prefixing applies only when the value provider actually has keys under the
                    // model name. With ModelName "filter" and a "filter.start" key present, the
                    // key becomes "filter.start"; otherwise the bare "start" is used.
                    if (bindingContext.ModelName.IsValid() &&
                        bindingContext.ValueProvider.ContainsPrefix(bindingContext.ModelName))
                    {
                        key = bindingContext.ModelName + "." + key;
                    }

                    var property = bindingContext.ModelType.GetProperty(keypair.Key);

                    var value = bindingContext.ValueProvider.GetValue(key);

                    if (value == null)
                    {
                        Log.Warn($"Unable to get the value for the request type: {key}");
                        
                        continue;
                    }
                        
                    // The lookup needs the exact type: an enum or bool property finds no entry,
                    // the KeyNotFoundException is logged by the catch, and the property keeps its
                    // default.
                    var converted = _switch[property.PropertyType].Invoke(value.AttemptedValue);

                    // A null means the value was empty or failed to parse. Skipping it keeps the
                    // constructor's default, so a bad "abc" for an int leaves the property at 0
                    // rather than failing the request.
                    if (converted == null)
                        continue;

                    property.SetValue(obj, converted);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Threw while BindModel");
                }
            }

            bindingContext.Model = obj;
            
            // Returns true even if every property failed, so callers cannot tell an empty request
            // from a fully bound one.
            return true;
        }

        #endregion
        
        #endregion

        static JsonModelBinder()
        {
            _switch = new Dictionary<Type, Func<string, object>>
            {
                { typeof(string),                 (s) => { return s; } },
            
                { typeof(DateTime),               (s) => s.IsValid() && DateTime.TryParse(           s, out var r) ? (object)r : null },
                { typeof(DateTime?),              (s) => s.IsValid() && DateTime.TryParse(           s, out var r) ? (object)r : null },
                { typeof(Guid),                   (s) => s.IsValid() && Guid.TryParse(               s, out var r) ? (object)r : null },
                { typeof(Guid?),                  (s) => s.IsValid() && Guid.TryParse(               s, out var r) ? (object)r : null },

                { typeof(double),                 (s) => s.IsValid() && double.TryParse(             s, out var r) ? (object)r : null },
                { typeof(double?),                (s) => s.IsValid() && double.TryParse(             s, out var r) ? (object)r : null },
                { typeof(int),                    (s) => s.IsValid() && int.TryParse(                s, out var r) ? (object)r : null },
                { typeof(int?),                   (s) => s.IsValid() && int.TryParse(                s, out var r) ? (object)r : null },
                { typeof(ushort),                 (s) => s.IsValid() && ushort.TryParse(             s, out var r) ? (object)r : null },
                { typeof(ushort?),                (s) => s.IsValid() && ushort.TryParse(             s, out var r) ? (object)r : null },
                { typeof(float),                  (s) => s.IsValid() && float.TryParse(              s, out var r) ? (object)r : null },
                { typeof(float?),                 (s) => s.IsValid() && float.TryParse(              s, out var r) ? (object)r : null },
                { typeof(long),                   (s) => s.IsValid() && long.TryParse(               s, out var r) ? (object)r : null },
                { typeof(long?),                  (s) => s.IsValid() && long.TryParse(               s, out var r) ? (object)r : null }
            };
        }
    }
}
