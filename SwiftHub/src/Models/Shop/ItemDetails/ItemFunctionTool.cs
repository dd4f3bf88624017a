/*
 * Wraps one FunctionToolResponse, which holds a tool's name and description.
 */
using Swiftly.Api.Contracts.Applications.Models;

namespace SwiftHub.Models.Shop.ItemDetails;

public class ItemFunctionTool
{
    public FunctionToolResponse ToolDetails { get; set; }
}
