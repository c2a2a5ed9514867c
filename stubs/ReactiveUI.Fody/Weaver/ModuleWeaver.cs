// Stand-in for the ReactiveUI.Fody weaver (package not served). For every auto-property marked
// [Reactive] on a class that implements ReactiveUI.IReactiveObject, the setter becomes
//     this.RaiseAndSetIfChanged(ref <backing field>, value, "Name");
// Properties with written-out accessor bodies are left as they are.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    private const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    private const string ReactiveObjectInterface = "ReactiveUI.IReactiveObject";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
        yield return "netstandard";
        yield return "mscorlib";
    }

    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        var raise = ModuleDefinition.ImportReference(extensions.Methods.Single(m =>
            m.Name == "RaiseAndSetIfChanged" && m.HasGenericParameters && m.Parameters.Count == 4));

        foreach (var type in ModuleDefinition.GetTypes().Where(t => t.IsClass))
        {
            foreach (var property in type.Properties)
            {
                if (property.SetMethod == null || property.SetMethod.IsStatic
                    || !property.CustomAttributes.Any(a => a.AttributeType.FullName == ReactiveAttributeName))
                {
                    continue;
                }

                var field = AutoPropertyBackingField(type, property);
                if (field == null)
                {
                    WriteDebug($"{type.FullName}.{property.Name}: accessor body written out, left as it is");
                    continue;
                }

                if (!ImplementsReactiveObject(type))
                {
                    WriteWarning($"{type.FullName}.{property.Name}: [Reactive] on a class that is no IReactiveObject");
                    continue;
                }

                WeaveSetter(type, property, field, raise);
            }
        }
    }

    private static FieldDefinition AutoPropertyBackingField(TypeDefinition type, PropertyDefinition property)
    {
        var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
        if (field == null)
        {
            return null;
        }

        var stores = property.SetMethod.Body.Instructions
            .Where(i => i.OpCode == OpCodes.Stfld).Select(i => ((FieldReference)i.Operand).Name).ToList();
        return stores.Count == 1 && stores[0] == field.Name ? field : null;
    }

    private bool ImplementsReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null;)
        {
            if (current.Interfaces.Any(i => InterfaceIsReactive(i.InterfaceType)))
            {
                return true;
            }

            if (current.BaseType == null)
            {
                return false;
            }

            try
            {
                current = current.BaseType.Resolve();
            }
            catch (AssemblyResolutionException)
            {
                return false;
            }
        }

        return false;
    }

    private static bool InterfaceIsReactive(TypeReference interfaceType)
    {
        if (interfaceType.FullName == ReactiveObjectInterface)
        {
            return true;
        }

        try
        {
            var definition = interfaceType.Resolve();
            return definition != null && definition.Interfaces.Any(i => InterfaceIsReactive(i.InterfaceType));
        }
        catch (AssemblyResolutionException)
        {
            return false;
        }
    }

    private void WeaveSetter(TypeDefinition type, PropertyDefinition property, FieldDefinition field, MethodReference raise)
    {
        TypeReference self = type;
        FieldReference fieldRef = field;
        if (type.HasGenericParameters)
        {
            var instance = new GenericInstanceType(type);
            foreach (var parameter in type.GenericParameters)
            {
                instance.GenericArguments.Add(parameter);
            }

            self = instance;
            fieldRef = new FieldReference(field.Name, field.FieldType, instance);
        }

        var call = new GenericInstanceMethod(raise);
        call.GenericArguments.Add(self);
        call.GenericArguments.Add(property.PropertyType);

        var body = property.SetMethod.Body;
        body.Instructions.Clear();
        body.Variables.Clear();
        body.ExceptionHandlers.Clear();
        var il = body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, fieldRef);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, call);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }
}
