/*
 * Declares one read-only SynchronizationContext property for implementers to expose.
 */
namespace CalvoMex
{
   using System.Threading;

   public interface ISynchronizable
   {
      SynchronizationContext SynchronizationContext { get; }
   }
}
