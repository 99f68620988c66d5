// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// Undo/redo: the history of commands, CommandManager and the results it hands back.
#include "Scene.h"
#include <memory>

namespace scene
{
	static std::vector<std::unique_ptr<Command>> g_undo, g_redo;

	void Command::Apply(int side)
	{
		switch (code)
		{
		case NameCmd: SetName(graphic, names[side]); break;
		case VisibilityCmd: SetVisible(graphic, visible[side]); break;
		case TransformCmd: SetTransform(graphic, transform[side]); break;
		case StatusCmd:
		case StatusUICmd:
			for (auto& entry : statuses[side]) SetStatuses(entry.first, entry.second);
			break;
		case DeleteCmd:
			if (side == 0) Insert(scene, graphic, index);
			else Remove(scene, graphic);
			break;
		}
	}

	void Record(Command* command)
	{
		g_undo.emplace_back(command);
		g_redo.clear();
	}

	void ClearHistory()
	{
		g_undo.clear();
		g_redo.clear();
	}

	void RecordStatusChange(const StatusSnapshot& before, int code, const float* uiBefore, const float* uiAfter)
	{
		auto* command = new Command{ code };
		for (auto& entry : before)
			if (entry.second != entry.first->statuses)
			{
				command->statuses[0].push_back(entry);
				command->statuses[1].emplace_back(entry.first, entry.first->statuses);
			}
		if (command->statuses[0].empty())
		{
			delete command;
			return;
		}
		if (uiAfter)
		{
			memcpy(command->ui[0], uiBefore, sizeof command->ui[0]);
			memcpy(command->ui[1], uiAfter, sizeof command->ui[1]);
		}
		Record(command);
	}
	// An undo's result holds the UI values from before the change, a redo's those from after it.
	struct CommandResult
	{
		int code;
		float ui[4];
	};

	// Moves the last command of one list to the other, applying the given side of it.
	static CommandResult* Step(std::vector<std::unique_ptr<Command>>& from, std::vector<std::unique_ptr<Command>>& to, int side, int none)
	{
		if (from.empty()) return new CommandResult{ none };
		Command* command = from.back().release();
		from.pop_back();
		command->Apply(side);
		to.emplace_back(command);
		auto* result = new CommandResult{ command->code };
		memcpy(result->ui, command->ui[side], sizeof result->ui);
		return result;
	}
}

using namespace scene;

BEVEL_API void* CommandManager_Instance() { return &g_undo; }
BEVEL_API void CommandManager_DeleteInstance() { ClearHistory(); }
BEVEL_API CommandResult* CommandManager_Undo() { return Step(g_undo, g_redo, 0, NoUndo); }
BEVEL_API CommandResult* CommandManager_Redo() { return Step(g_redo, g_undo, 1, NoRedo); }
BEVEL_API int CommandManager_UndoCount() { return (int)g_undo.size(); }
BEVEL_API int CommandManager_RedoCount() { return (int)g_redo.size(); }

BEVEL_API int CommandResult_GetCode(CommandResult* result) { return result->code; }
BEVEL_API void CommandResult_Delete(CommandResult* result) { delete result; }
BEVEL_API float CommandResultWithUIValues_AutoClean(CommandResult* result) { return result->ui[0]; }
BEVEL_API float CommandResultWithUIValues_CropTop(CommandResult* result) { return result->ui[1]; }
BEVEL_API float CommandResultWithUIValues_CropBottom(CommandResult* result) { return result->ui[2]; }
BEVEL_API float CommandResultWithUIValues_CropRadius(CommandResult* result) { return result->ui[3]; }
