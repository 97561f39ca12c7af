// Stand-in for Visual Studio's Microsoft.VisualStudio.TeamFoundation.TeamFoundationServerExt, which only Visual
// Studio, the package's host, provides: the members the package calls, so that it compiles here.
namespace Microsoft.VisualStudio.TeamFoundation
{
    public class TeamFoundationServerExt
    {
        public ProjectContextExt ActiveProjectContext { get; set; }
    }

    public class ProjectContextExt
    {
        public string DomainUri { get; set; }

        public string ProjectUri { get; set; }
    }
}
