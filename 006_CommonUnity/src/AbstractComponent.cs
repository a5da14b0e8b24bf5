/*
 * Fills a component's fields and event hooks by reflection. Member fields are looked up by name
 * among child transforms, and Autowired fields by GetComponent-style searches on the object, its
 * children or its parents. OnAction methods are subscribed to the UI events of named children.
 * Awake runs Initialize once, which binds the concrete type and then each base type up to
 * AbstractComponent. Types marked UseInjectionOnlyInEditor skip field binding at runtime and have
 * their fields filled in OnValidate in the editor instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Ext;
using Common.Unity.Attributes;
using Common.Unity.Components;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Common.Unity {
  /// <summary>
  /// Subclasses that override Awake must call base.Awake() or Initialize(), or nothing gets bound.
  /// </summary>
  public abstract class AbstractComponent : MonoBehaviour {
    
    /// <summary>
    /// Makes Initialize bind only once, even if a subclass calls it before Awake does.
    /// </summary>
    private bool initialized;

    private bool transformCached;
    private Transform _transform;
    public Transform Transform => _transform == null ? _transform = transform : _transform;

    /// <summary>
    /// Cached main camera
    /// </summary>
    private Camera _camera;
    /// <summary>
    /// Unity's == treats a destroyed camera as null, so Camera.main is looked up again once the
    /// cached camera is gone.
    /// </summary>
    public Camera Camera => _camera == null ? _camera = Camera.main : _camera;

    /// <summary>
    /// Lets components outside this hierarchy be bound; for them the walk continues through their
    /// Unity base types to the end of the type chain.
    /// </summary>
    public static void Initialize(Component self) {
      if (self == null) return;
      Initialize(self, self.GetType());
    }

    protected virtual void Initialize() {
      if (initialized) return;
      initialized = true;
      Initialize(this, GetType());
    }

    /// <summary>
    /// For C : B : AbstractComponent this binds C, then B, and stops before AbstractComponent.
    /// </summary>
    private static void Initialize(Component self, Type type) {
      do {
        BindAll(self, type);
        type = type.BaseType;
      } while (type != null && type != typeof(AbstractComponent));
    }
    
    protected virtual void Awake() {
      Initialize();
    }

    /// <summary>
    /// Scans only the concrete type's runtime fields and does not skip SerializeField fields;
    /// Member wins over Autowired on a field carrying both.
    /// </summary>
    protected virtual void OnValidate() {
      var type = GetType();
      var attribute = type.GetCustomAttribute<UseInjectionOnlyInEditor>();
      if (attribute != null) {
        foreach (var fieldInfo in type.GetRuntimeFields()) {
          var member = fieldInfo.GetCustomAttribute<Member>();
          if (member != null) BindViewField(this, fieldInfo, member);
          else {
            var autowired = fieldInfo.GetCustomAttribute<Autowired>();
            if (autowired != null) BindAutowiredField(this, fieldInfo, autowired);
          }
        }
      }
    }

    /// <summary>
    /// Event binding is skipped only for marked types that set WithoutEventBinding. Field binding
    /// runs only for unmarked types, since OnValidate fills the fields of marked ones.
    /// </summary>
    private static void BindAll(Component self, Type type) {
      var attribute = type.GetCustomAttribute<UseInjectionOnlyInEditor>();
      if (attribute == null || !attribute.WithoutEventBinding) {
        foreach (var methodInfo in type.GetRuntimeMethods()) {
          var onAction = methodInfo.GetCustomAttribute<OnAction>();
          if (onAction != null) BindOnAction(self, methodInfo, onAction);
        }
      }

      if (attribute != null) return;

      foreach (var fieldInfo in type.GetRuntimeFields()) {
        // SerializeField fields keep their serialized value at runtime.
        var _ = fieldInfo.GetCustomAttribute<SerializeField>();
        if (_ != null) continue;
        var member = fieldInfo.GetCustomAttribute<Member>();
        if (member != null) BindViewField(self, fieldInfo, member);
        else {
          var autowired = fieldInfo.GetCustomAttribute<Autowired>();
          if (autowired != null) BindAutowiredField(self, fieldInfo, autowired);
        }
      }
    }

    /// <summary>
    /// Each descendant matched by name is subscribed once for every supported control it carries.
    /// Button and MouseListener invoke the method with no arguments, Toggle with a bool and Slider
    /// with a float. MethodInfo.Invoke throws when the method's parameters do not match.
    /// </summary>
    private static void BindOnAction(Component self, MethodInfo methodInfo, OnAction onAction) {
      var children = self.transform.FindDeepChildAll(onAction.Member, false);
      children.ForEach(tr => {
        var go = tr as Component;
        if (go.TryGetComponent<Button>(out var btn)) {
          btn.onClick.AddListener(() => methodInfo.Invoke(self, Array.Empty<object>()));
        }
        if (go.TryGetComponent<Toggle>(out var toggle)) {
          toggle.onValueChanged.AddListener(value => methodInfo.Invoke(self, new object[] {value}));
        }
        if (go.TryGetComponent<Slider>(out var slider)) {
          slider.onValueChanged.AddListener(newVal => methodInfo.Invoke(self, new object[] {newVal}));
        }
        if (go.TryGetComponent<MouseListener>(out var mouseListener)) {
          mouseListener.WhenClick.AddListener(() => methodInfo.Invoke(self, new object[0]));
        }
      });
    }

    private static void BindAutowiredField(Component self, FieldInfo memberInfo, Autowired autowired) {
      var memberType = memberInfo.FieldType;
      var isArray = false;
      if (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(List<>)) {
        isArray = true;
        memberType = memberType.GenericTypeArguments[0];
      }
      else if (memberType.IsArray) {
        isArray = true;
        memberType = memberType.GetElementType();
      }

      // 已经绑定过，就不动了
      if (memberInfo.GetValue(self) != null) return;

      object arg = null;
      // The flags (Editor, Weak, GetOnly) leave the lookup where its kind says; a context lookup
      // searches the object and its parents.
      var kind = (autowired.Type & AutowiredType.ContextLookup) != 0 ? AutowiredType.PARENT : (AutowiredType) ((int) autowired.Type & 3);
      // Masking with 3 keeps the two low bits; a value there that matches none of the cases leaves
      // arg null.
      switch (kind) {
        case AutowiredType.SELF:
          arg = isArray ? self.GetComponents(memberType) : self.GetComponent(memberType);
          break;
        case AutowiredType.CHILDREN:
          arg = isArray ? self.GetComponentsInChildren(memberType) : self.GetComponentInChildren(memberType);
          break;
        case AutowiredType.PARENT:
          arg = isArray ? self.GetComponentsInParent(memberType) : self.GetComponentInParent(memberType);
          break;
      }
      // GetComponents returns an empty array, not null, when nothing matches, so only single-value
      // lookups can reach this error.
      if (autowired.Required && arg == null) 
        Debug.LogError($"Cannot find autowired for member '{memberType.FullName} {memberInfo.Name}', not found in {self.GetType().FullName}");
      // GetComponents returns Component[], which a T[] or List<T> field cannot take, so a
      // correctly typed collection is built by copying. A null result gives an empty collection.
      if (isArray) {
        if (memberInfo.FieldType.IsArray) {
          var args = Array.CreateInstance(memberType, (arg as Array)?.Length ?? 0);
          if (arg != null)
            Array.Copy(arg as Array, args, args.Length);
          arg = args;
        }
        else {
          var listType = typeof(List<>).MakeGenericType(memberType);
          var list = Activator.CreateInstance(listType) as IList;
          (arg as Array)?.Cast<object>().ForEach(o => list.Add(o));
          arg = list;
        }
      }
      memberInfo.SetValue(self, arg);
    }

    /// <summary>
    /// Returns false for non-collection fields, so BindViewField does a single lookup instead.
    /// Children lacking the element type's component are dropped and no Required check runs, so a
    /// miss assigns an empty collection.
    /// </summary>
    private static bool BindViewFieldMultiple(Component self, FieldInfo memberInfo, Member member, string cmpName) {
      var memberType = memberInfo.FieldType;
      var isArray = false;
      if (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(List<>)) {
        isArray = true;
        memberType = memberType.GenericTypeArguments[0];
      }
      else if (memberType.IsArray) {
        isArray = true;
        memberType = memberType.GetElementType();
      }

      if (!isArray) return false;
      var children = !member.OnlyFirstLevel
        ? self.transform.FindDeepChildAll(cmpName, false)
        : new List<Transform>() {self.transform.Find(cmpName)};
      object arg = children.Where(tr => tr != null).Select(tr => tr.GetComponent(memberType)).Where(it => it != null).ToArray();

      if (memberInfo.FieldType.IsArray) {
        var args = Array.CreateInstance(memberType, (arg as Array)?.Length ?? 0);
        Array.Copy(arg as Array, args, args.Length);
        arg = args;
      }
      else {
        var listType = typeof(List<>).MakeGenericType(memberType);
        var list = Activator.CreateInstance(listType) as IList;
        (arg as Array)?.Cast<object>().ForEach(o => list.Add(o));
        arg = list;
      }
      
      memberInfo.SetValue(self, arg);
      return true;
    }

    private static void BindViewField(Component self, FieldInfo memberInfo, Member member) {
      // Uses Member.Name if set, else the field name minus one leading underscore; a field _title
      // with no name looks for a child named title.
      var cmpName = string.IsNullOrEmpty(member.Name) ? memberInfo.Name.StartsWith("_") ? memberInfo.Name.Substring(1) : memberInfo.Name : member.Name;
      var multiple = BindViewFieldMultiple(self, memberInfo, member, cmpName);
      if (multiple) return;
      var target = member.OnlyFirstLevel ? self.transform.Find(cmpName) : self.transform.FindDeepChild(cmpName);
      // A missing object or component logs only when Required is set, and the field keeps its old
      // value either way.
      if (target != null) {
        var fieldType = memberInfo.FieldType;
        var fieldCmp = target.GetComponent(fieldType);
        if (fieldCmp != null) {
          memberInfo.SetValue(self, fieldCmp);
        } else if (member.Required) {
          Debug.LogError($"Cannot find component in view member: {cmpName} ({fieldType.FullName}) in {self.GetType().FullName}");
        }
      }
      else {
        if (member.Required) Debug.LogError($"Cannot find view member: {cmpName} in {self.GetType().FullName} ({self.gameObject.name})");
      }
    }
  }
}
