/*
 * Generic Entity Framework repository for one entity type, built on a MigrationContext and its
 * DbSet, which derived classes assign in their constructors. Reads query Set and can be filtered,
 * eager-loaded by comma-separated navigation paths, and ordered. Each Insert, Delete or Update
 * calls SaveChanges at once, so every write is saved on its own. Disposing the repository disposes
 * its context.
 */
namespace App.DataTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;

    public class Repository<TEntity> : IDisposable
        where TEntity : class
    {
        /// <summary>
        /// Both fields must be set before any other member is called, since every method reads them
        /// directly.
        /// </summary>
        internal MigrationContext Context;
        internal DbSet<TEntity> Set;
        bool disposed;

        public virtual IEnumerable<TEntity> GetAll(
            Expression<Func<TEntity, bool>> predicate = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            string perfIncludes = "")
        {
            IQueryable<TEntity> query = Set;

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            // A null or empty string adds no includes, and empty entries are dropped, so "A,,B"
            // includes only "A" and "B".
            foreach (var include in perfIncludes == null ? new string[] { } : perfIncludes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                query = query.Include(include);
            }


            if (orderBy == null)
                return query.ToList();
            else
                return orderBy(query).ToList();

        }

        public virtual TEntity GetById(object key1)
        {
            return Set.Find(key1);
        }

        public virtual List<TEntity> GetList()
        {
            return Set.ToList();
        }

        public virtual TEntity Insert(TEntity entity)
        {
            TEntity added = Set.Add(entity);
            // The returned count is not used, and SaveChanges runs immediately.
            int c = Context.SaveChanges();
            return entity;
        }

        /// <summary>
        /// Delete using a Primary key
        /// </summary>
        public virtual void Delete(object key1)
        {
            // A key with no matching row makes Find return null, and then nothing is deleted.
            TEntity entity = Set.Find(key1);
            if (entity == null)
                return;
            Delete(entity);
        }

        public virtual void Delete(TEntity entity)
        {
            // Remove only works on entities the context tracks, so an entity loaded elsewhere is
            // attached first.
            if (Context.Entry(entity).State == EntityState.Detached)
                Set.Attach(entity);

            TEntity removed = Set.Remove(entity);
            int c = Context.SaveChanges();
        }

        public virtual TEntity Update(TEntity entity)
        {
            TEntity attached = Set.Attach(entity);
            // Marking the entity Modified makes SaveChanges write all of its mapped columns, not
            // only the ones that changed.
            Context.Entry(entity).State = EntityState.Modified;
            int c = Context.SaveChanges();
            return entity;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Context?.Dispose();
                }
            }
            // A second Dispose call skips disposing the context because this flag is already set.
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
