/*
 * Carries the EntityBase instance that a repository change event refers to.
 */
using System;
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository
{
    public class RepositoryEntityChangedEventArgs : EventArgs
    {
        public EntityBase Entity { get; }

        public RepositoryEntityChangedEventArgs(EntityBase entity)
        {
            Entity = entity;
        }
    }
}
