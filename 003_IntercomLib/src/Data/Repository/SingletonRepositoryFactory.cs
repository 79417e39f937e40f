/*
 * Creates at most one repository per requested repository type and caches it, building each by
 * reflection with the same constructor arguments for every type.
 */
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;
using System;
using System.Collections.Concurrent;

namespace IntercomLib.Data.Repository
{
    public class SingletonRepositoryFactory : IRepositoryFactory
    {
        private readonly object[] _repositoryConstructorArgs;
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<Type, object> _repositoryObjects = new ConcurrentDictionary<Type, object>();

        public SingletonRepositoryFactory()
        {
            _repositoryConstructorArgs = new object[0];
        }

        /// <summary>
        /// These arguments go to every repository's constructor, so each repository type needs a
        /// public constructor matching them; Activator.CreateInstance throws MissingMethodException
        /// otherwise.
        /// </summary>
        public SingletonRepositoryFactory(params object[] repositoryConstructorArgs)
        {
            _repositoryConstructorArgs = repositoryConstructorArgs;
        }

        public TRepository GetRepository<TEntity, TRepository>() where TEntity : EntityBase where TRepository : IRepository<TEntity>
        {
            if (_repositoryObjects.ContainsKey(typeof(TRepository)))
            {
                return (TRepository) _repositoryObjects[typeof(TRepository)];
            }
            
            // The lock plus the second check stop two threads that both missed the fast path from
            // each creating an instance for the same type.
            lock (_lock)
            {
                if (!_repositoryObjects.ContainsKey(typeof(TRepository)))
                {
                    _repositoryObjects[typeof(TRepository)] = (TRepository)Activator.CreateInstance(typeof(TRepository), _repositoryConstructorArgs);
                }

                return (TRepository)_repositoryObjects[typeof(TRepository)];
            }
        }
    }
}
