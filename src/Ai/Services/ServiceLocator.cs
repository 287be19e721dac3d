using System;
using System.Collections.Generic;
using Serialization;

namespace LORROTEC.FendeTia.Ai.Services
{
    /// <summary>
    /// Class represents the service locator.
    /// Uses to provide singletones and transient object of different services.
    /// As it is a part of level it is serialized along with other parts of the level.
    /// </summary>
    [SaveGameSerialize]
    public class ServiceLocator : IServiceCreator, IServiceLocator
    {
        /// <summary>
        /// Wraps one registration: a shared instance or a factory.
        /// </summary>
        private interface IReferenceHolder
        {
            /// <summary>
            /// Type of object which will be provided to client.
            /// </summary>
            Type referenceType { get; }

            /// <summary>
            /// Is serializable.
            /// SerializableAttribute is not suitable here as it describes the whole set of services.
            /// </summary>
            bool isSerializable { get; }

            /// <summary>
            /// Is team service. If so it requires initialization with some team.
            /// </summary>
            bool isTeamService { get; }

            /// <summary>
            /// Gets the object instance or creates a new one depending on the holder typie(singleton or transient). 
            /// </summary>
            /// <returns>Instance.</returns>
            /// <param name="locator">Service locator.</param>
            object GetReference(IServiceLocator locator);
        }

        /// <summary>
        /// Singleton holder store service instance inside of itself. Instance is aleways one for one service.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public class SingletonHolder<T> : IReferenceHolder
        {
            bool _inited;
            T _instance;

            public SingletonHolder(T instance)
            {
                _instance = instance;
                // Instances that need no Init count as ready. The others get Init on the first
                // GetReference, with the locator that asks.
                _inited = !(instance is IInitializableService);
            }

            public object GetReference(IServiceLocator locator)
            {
                if (!_inited)
                {
                    (_instance as IInitializableService).Init(locator);
                    _inited = true;
                }

                return _instance;
            }

            public bool isSerializable
            {
                get
                {
                    // Only IServiceCreator instances go into servicesStore and are saved.
                    return _instance is IServiceCreator;
                }
            }
            public bool isTeamService
            {
                get
                {
                    return false;
                }
            }
            public Type referenceType
            {
                get
                {
                    // The runtime type of the instance, not T. StoreReferences keys servicesByType
                    // with it.
                    return _instance.GetType();
                }
            }
        }

        /// <summary>
        /// The instance factory. Keeps no instance of service but provides new transient object of each GetInstance call.
        /// </summary>
        /// <typeparam name="T">Type of service.</typeparam>
        public class InstanceFactory<T> : IReferenceHolder where T : new()
        {
            public object GetReference(IServiceLocator locator)
            {
                // A new instance on every call, each given its own Init.
                var result = new T();

                if (result is IInitializableService)
                    (result as IInitializableService).Init(locator);

                return result;
            }

            public bool isSerializable
            {
                get
                {
                    return false;
                }
            }

            public bool isTeamService
            {
                get
                {
                    return false;
                }
            }

            public Type referenceType
            {
                get
                {
                    return typeof(T);
                }
            }
        }

        /// <summary>
        /// The instance factory. Keeps no instance of service but provides new transient object of each GetInstance call.
        /// </summary>
        /// <typeparam name="T">Type of service.</typeparam>
        public class TeamInstanceFactory<T> : IReferenceHolder where T : new()
        {
            public object GetReference(IServiceLocator locator)
            {
                // No Init here: FindTeamService calls ITeamService.Init with the team.
                var result = new T();
                return result;
            }
            public bool isSerializable
            {
                get
                {
                    return false;
                }
            }

            public bool isTeamService
            {
                get
                {
                    return true;
                }
            }

            public Type referenceType
            {
                get
                {
                    return typeof(T);
                }
            }
        }

        /// <summary>
        /// Delegate for serializable service creator, which creates it by a service type.
        /// </summary>
        [CreatorForInterface(typeof (IServiceCreator))]
        public class DeserializeCreator : ICreateObject
        {
            public static ServiceLocator locator;

            public object Create(Type itemType)
            {
                // The locator stands for itself. Any other type comes from FindServiceByType,
                // which knows only the types recorded by the last StoreReferences and throws for
                // others. locator must be set before loading.
                return itemType == typeof (ServiceLocator) ? locator : locator.FindServiceByType(itemType);
            }
        }

        // This dictionary prevents serialization of type registrations
        // which are not implement ISaveGameSerializable
        [DoNotSerialize]
        private readonly Dictionary<Type, IReferenceHolder> _services = new Dictionary<Type, IReferenceHolder>();

        [DoNotSerialize]
        private readonly Dictionary<Type, IReferenceHolder> servicesByType = new Dictionary<Type, IReferenceHolder>();

        /// <summary>
        /// The services storage.
        /// List is used here as some of serivces references may be referenced by the same instance.
        /// Though services itself are persistent by the fact they are registered in the locator, 
        /// but having various references to one singleton object in mono drags serializing it to the 
        /// storage in a right way.
        /// </summary>
        [Serialize]
        private readonly List<object> servicesStore = new List<object>();

        // This dictionary contains team services instances
        [Serialize]
        private readonly Dictionary<IgTeam, List<object>> _servicesByTeam = new Dictionary<IgTeam, List<object>>();

        public bool IsDeserialization()
        {
            return LevelSerializer.IsDeserializing;
        }

        /// <summary>
        /// Throws for an unknown type and for a team service, which must come from FindTeamService.
        /// </summary>
        public T FindService<T>()
        {
            IReferenceHolder holder;
            Type type = typeof(T);
            if (!_services.TryGetValue(type, out holder))
            {
                throw new ServiceLocatorException("Service " + type.Name + " not found!");
            }

            if (holder.isTeamService)
            {
                throw new ServiceLocatorException("Service " + type.Name + " is for team!");
            }

            return (T)holder.GetReference(this);
        }

        public void AddTeam(IgTeam team)
        {
            // Adding a team twice keeps its existing services.
            if (_servicesByTeam.ContainsKey(team))
                return;
            _servicesByTeam.Add(team, new List<object>());
        }

        public T FindTeamService<T>(IgTeam team)
        {
            List<object> servicesByTeam;
            // AddTeam must come first, or this throws.
            if (!_servicesByTeam.TryGetValue(team, out servicesByTeam))
            {
                throw new ServiceLocatorException("Team " + team.name + " not found!");
            }

            IReferenceHolder holder;
            Type type = typeof(T);
            if (!_services.TryGetValue(type, out holder))
            {
                throw new ServiceLocatorException("Service " + type.Name + " not found!");
            }

            if (!holder.isTeamService)
            {
                throw new ServiceLocatorException("Service " + type.Name + " is not for team!");
            }

            // One instance per concrete type and team, matched by exact runtime type and created
            // on first request.
            object service = servicesByTeam.Find(x => x.GetType() == holder.referenceType);
            if (service == null)
            {
                service = holder.GetReference(this);
                if (!(service is ITeamService))
                {
                    throw new ServiceLocatorException("Service " + type.Name + " is not team!");
                }

                (service as ITeamService).Init(this, team, false);
                // Added only after Init returns, so asking for the same service of the same team
                // inside its Init makes a second instance.
                servicesByTeam.Add(service);
            }

            return (T)service;
        }

        /// <summary>
        /// After loading, every stored team service gets Init again with afterDeserialize true.
        /// Services never requested before saving are created later on first request.
        /// </summary>
        public void InitTeamServicesAfterDeserialize()
        {
            foreach (var pair in _servicesByTeam)
            {
                foreach (var service in pair.Value)
                {
                    (service as ITeamService).Init(this, pair.Key, true);
                }
            }
        }

        public IEnumerable<IgTeam> GetTeams()
        {
            return _servicesByTeam.Keys;
        }

        public object FindServiceByType(Type type)
        {
            IReferenceHolder holder;
            if (!servicesByType.TryGetValue(type, out holder))
            {
                throw new ServiceLocatorException("Service " + type.Name + " not found!");
            }

            return holder.GetReference(this);
        }

        public void AddSingleton<T>(T service)
        {
            Type type = typeof(T);
            if (_services.ContainsKey(type))
            {
                throw new ServiceLocatorException("Service " + type.Name + " already registered!");
            }

            // Registered under T as declared, so the caller chooses the type it is found by. Each
            // type can be registered once.
            _services.Add(type, new SingletonHolder<T>(service));
        }

        public void AddTeamService<T1, T2>() where T2 : T1, new()
        {
            Type type = typeof(T1);
            if (_services.ContainsKey(type))
            {
                throw new ServiceLocatorException("Service " + type.Name + " already registered!");
            }

            // A new T2 is created per team. T2 must implement ITeamService, or FindTeamService
            // throws.
            _services.Add(type, new TeamInstanceFactory<T2>());
        }

        public void AddType<T>() where T : new()
        {
            Type type = typeof(T);
            if (_services.ContainsKey(type))
            {
                throw new ServiceLocatorException("Service " + type.Name + " already registered!");
            }

            _services.Add(type, new InstanceFactory<T>());
        }

        /// <summary>
        /// Version of AddType, which lets explicitly setting type, which should be provided by the services locator. 
        /// </summary>
        /// <param name="T1">T1 type of service which can get by this type.</param>
        /// <param name="T2">T2 type of service, which will be crated with parameterless constructor.</param>
        public void AddType<T1, T2>() where T2 : T1, new()
        {
            Type type = typeof(T1);
            if (_services.ContainsKey(type))
            {
                throw new ServiceLocatorException("Service " + type.Name + " already registered!");
            }

            // A new T2 for every request of T1.
            _services.Add(type, new InstanceFactory<T2>());
        }

        /// <summary>
        /// Call before saving. Every registration is asked for a reference: singletons get their
        /// Init, and each factory builds an instance used only for its type.
        /// </summary>
        public void StoreReferences()
        {
            servicesStore.Clear();
            servicesByType.Clear();
            foreach (KeyValuePair<Type, IReferenceHolder> pair in _services)
            {
                object reference = pair.Value.GetReference(this);

                if (pair.Value.isSerializable)
                {
                    // A singleton registered under several types is added once per registration.
                    servicesStore.Add(reference);
                }

                // Overwritten when two registrations give the same runtime type; the last one
                // wins.
                servicesByType[reference.GetType()] = pair.Value;
            }
        }
    }
}
