/*
 * Namespaces the view-model files import that hold no type yet; declared here so those imports
 * resolve.
 */
namespace SukuyoPro.Presentation.Themes
{
}

namespace SukuyoPro.Presentation.Views
{
}

namespace SukuyoPro.Application.Customers
{
}

namespace SukuyoPro.Application.Presentation
{
}

namespace SukuyoPro.Application.Exporting
{
}
