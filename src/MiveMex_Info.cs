/*
 * Supplies the plugin's assembly metadata to Grasshopper: name, icon, description, a fixed Id and
 * author details, with each property building its value on every read. The icon is the same
 * resource that MiveMex_Icon registers for the category.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using MiveMex.Properties;

namespace MiveMex
{
    public class MiveMex_Info : GH_AssemblyInfo
    {
        public const string Version = "0.4.1";

        public override string Name
        {
            get
            {
                return "MiveMex";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                return Resources.miveMex_wall_000;
            }
        }
        public override string Description
        {
            get
            {
                return "Free Architecture Tools for Grasshopper";
            }
        }
        public override Guid Id
        {
            get
            {
                // The Id identifies this assembly to Grasshopper, so a new GUID here would make it
                // a different plugin.
                return new Guid("d29c9f40-a4d3-49da-be7b-ba5e132f0511");
            }
        }
        public override string AuthorName
        {
            get
            {
                return "Sample Author";
            }
        }
        public override string AuthorContact
        {
            get
            {
                return "author@mail.example";
            }
        }
    }
}
