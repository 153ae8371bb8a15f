/*
 * Builds a regular polyhedron from 6 and places it with the identity matrix, checking that the
 * origin is inside; after Reverse and a second ToWorld, it checks the origin is outside.
 */
using Microsoft.Xna.Framework;
using MySystem;
using Xunit;

namespace Selmetro.Tests
{
    /// <summary>
    /// The solid shapes' building blocks.
    /// </summary>
    public class PolyhedronTests
    {
        [Fact]
        public void ReversedShapeHasItsCentreOutside()
        {
            Polyhedron p = Polyhedron.CreateRegularPolyhedron(6);
            p.ToWorld(Matrix.Identity);
            Assert.True(p.IsInner(Vector3.Zero));
            p.Reverse();
            p.ToWorld(Matrix.Identity);
            Assert.False(p.IsInner(Vector3.Zero));
        }
    }
}
