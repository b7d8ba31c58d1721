/*
 * A stencil book that belongs to one drawing and takes its title from that drawing's name. Adding
 * a stencil puts the stencil's page into the drawing and records the stencil; null and duplicate
 * stencils are rejected. The parameterless constructor leaves both fields null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Drawio.Stencils
{
    [DataContract]
    public class Book
    {
        public Book() { }

        public Book(Drawing drawing)
        {
            this.drawing = drawing ?? throw new ArgumentNullException("drawing");
            stencils = new List<Stencil>();
        }

        [DataMember]
        public readonly Drawing drawing;

        [DataMember]
        public readonly List<Stencil> stencils;

        public string Title => drawing.Name;

        public void AddStencil(Stencil stencil)
        {
            if (stencil == null)
                throw new ArgumentNullException("stencil");

            if (stencils.Contains(stencil))
                throw new ArgumentException("уже добавлен");

            drawing.Pages.Add(stencil.Page);
            stencils.Add(stencil);
        }
    }
}
