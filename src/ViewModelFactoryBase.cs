/*
 * Builds view models by reflection, filling each constructor parameter from a set of shared
 * objects or an optional StructureMap container. The constructor calls the abstract
 * InitViewModelFactory and then InitSharedObjectsContainer before any subclass constructor body
 * runs. Later CreateViewModel calls resolve parameters against whatever the set holds at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welnevel.Ted.Editor.Helpers;
using StructureMap;

namespace Welnevel.Ted.Editor
{
    public abstract class ViewModelFactoryBase
    {
        /// <summary>
        /// Holds the objects handed to view model constructors. Entries are matched by runtime
        /// type, and a HashSet keeps no order among them.
        /// </summary>
        private readonly ISet<object> _sharedObjectsContainer;

        private readonly IContainer _iocContainer;

        protected ViewModelFactoryBase(IContainer iocContainer, params object[] initParams)
        {
            _iocContainer = iocContainer;
            _sharedObjectsContainer = new HashSet<object>();
            InitViewModelFactoryCore(_sharedObjectsContainer, initParams);
        }

        protected abstract void InitSharedObjectsContainer(ISet<object> sharedObjectsContainer);

        protected abstract void InitViewModelFactory(params object[] initParams);

        protected IEnumerable<TViewModel> CreateViewModels<TViewModel>()
        {
            // The result is materialized, so instances are built once per call and not again on
            // each enumeration.
            return GetAllChildrenTypes(typeof(TViewModel)).Select(CreateViewModel<TViewModel>).ToList();
        }

        protected TViewModel CreateViewModel<TViewModel>(Type viewModelType)
        {
            if (!viewModelType.CanBeCastTo(typeof(TViewModel)))
                throw new ArgumentOutOfRangeException("viewModelType", string.Format("{0} cannot be cast to {1}!", viewModelType.Name, typeof(TViewModel).Name));
            var constructorInfos = viewModelType.GetConstructors();
            var constructorParams = new List<object>();
            // Only the first public constructor is used. A type with none throws
            // IndexOutOfRangeException here.
            var constructorInfo = constructorInfos[0];
            var paramInfos = constructorInfo.GetParameters();
            foreach (var paramInfo in paramInfos)
            {
                constructorParams.Add(GetConstructorParamByType(paramInfo.ParameterType));
            }
            return (TViewModel)Activator.CreateInstance(viewModelType, constructorParams.ToArray());
        }

        protected IEnumerable<Type> GetAllChildrenTypes(Type baseType)
        {
            // Only the entry assembly is scanned. Interfaces are matched through the implemented
            // interfaces, and classes through base types.
            return baseType.IsInterface
                ? Assembly.GetEntryAssembly().GetTypes()
                    .Where(x => x.IsConcrete() && x.GetInterfaces().Contains(baseType)).ToList()
                : Assembly.GetEntryAssembly().GetTypes()
                    .Where(x => x.IsConcrete() && x.GetBaseTypes().Contains(baseType)).ToList();
        }

        private void InitViewModelFactoryCore(ISet<object> sharedObjectsContainer, params object[] initParams)
        {
            InitViewModelFactory(initParams);
            InitSharedObjectsContainer(sharedObjectsContainer);
        }

        private object GetConstructorParamByType(Type parameterType)
        {
            // An exact type match is tried before any assignable one. Without it, a parameter
            // typed as a base class could receive a different shared subclass instance.
            var sharedObject = _sharedObjectsContainer.FirstOrDefault(x => x.GetType() == parameterType);
            if (sharedObject != null) return sharedObject;

            sharedObject = _sharedObjectsContainer.FirstOrDefault(x => x.GetType().CanBeCastTo(parameterType));
            if (sharedObject != null) return sharedObject;


            // The IoC container is used only when no shared object fits and one was supplied.
            // Otherwise the method throws.
            if (_iocContainer != null)
            {
                return _iocContainer.GetInstance(parameterType);
            }

            throw new ArgumentOutOfRangeException("parameterType", string.Format("Object of type {0} was not found in shared objects collection!", parameterType));
        }
    }
}
