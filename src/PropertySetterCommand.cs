/*
 * Base for commands that either set a value or log the current one. If built with a value, Execute
 * passes it to Set. If built without one, Execute logs Get() through DisplayValue.
 */
using System;

namespace EFT.Console.Core
{
    public abstract class PropertySetterCommand<T> : SyncCommand
    {
        private readonly T _data;
        /// <summary>
        /// Separates "no value given" from a given default such as 0 or null.
        /// </summary>
        private readonly bool _hasData;

        protected abstract void Set(T v);
        protected abstract T Get();

        public PropertySetterCommand()
        {
            _hasData = false;
        }
        public PropertySetterCommand(T data)
        {
            _hasData = true;
            _data = data;
        }

        public override object[] ArgumentsValue => _hasData ? new object[] { _data } : Array.Empty<object>();

        public override void Execute()
        {
            if (_hasData)
            {
                Set(_data);
                return;
            }

            UnityEngine.Debug.Log(DisplayValue(Get()));
        }

        protected virtual string DisplayValue(T data) => data?.ToString();
    }
}
