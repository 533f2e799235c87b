/*
 * Dispatches editor actions to their handlers and refreshes the monitor states of an SFC block.
 * Action reads the pending state name from ActionEnv and calls the matching HandleDGV,
 * HandlePrimitive, HandleEdit or HandleNodeTree method. When that handler returns true, Action
 * passes the primitive dictionary to the block's OperateHistory; it then resizes the grid, resets
 * ActionEnv and runs CheckRule. MonitorProcess collects step names from start and common nodes and
 * asks the block's GetProcessMonitor callback for their values. It then stores an ON, OFF or ERR
 * state for each of those cells.
 */
using System.Collections.Generic;
using System.Drawing;
using SFCModule.SFC;
using SFCModule.View;
using SFCModule.Model;
using System;

namespace SFCModule.Control.UIAction
{

    class UIAction
    {
        #region public Action
        //根据不同的情况进行对应的处理
        internal static void Action(SFCView view)
        {
            // With no block loaded, only the grid is resized and the state reset; the code after
            // this return reads view.SFCBlock.
            if(view.SFCBlock == null)
            {
                HandleDGV.ReSize(view);         //调整DGV的大小
                ActionEnv.InitManualState();
                return;
            }
            string state = ActionEnv.GetState();
            // Stays false for any state name not listed below, so such a state skips the history
            // call but still triggers the resize, the reset and the rule check.
            bool flag = false;
            switch (state)
            {
                case "ReSize":
                    flag = HandleDGV.ReSize(view);
                    break;
                case "InsertRow":
                    flag = HandleDGV.InsertRow(view.DGV, view.SFCBlock);
                    break;
                case "InsertColumn":
                    flag = HandleDGV.InsertColumn(view.DGV, view.SFCBlock);
                    break;
                case "DeleteRow":
                    flag = HandleDGV.DeleteRow(view.DGV, view.SFCBlock);
                    break;
                case "DrawStartNode":
                case "DrawCommonNode":
                case "DrawConditionNode":
                case "DrawJumpNode":
                case "DrawEndNode":
                case "DrawSelectEnter":
                case "DrawSelectExit":
                case "DrawParallelEnter":
                case "DrawParallelExit":
                case "DrawVertical":
                case "AddBranch":
                case "DeleteBranch":
                case "DrawBranchLine":
                    flag = HandlePrimitive.AddPrimitive(view.DGV, view.SFCBlock, state);
                    break;
                case "Delete":
                    flag = HandlePrimitive.DeletePrimitive(view.DGV, view.SFCBlock);
                    break;
                case "ClickCell":
                    flag = HandlePrimitive.ShowPrimitiveLad(view.DGV, view.SFCBlock);
                    break;
                case "DoubleClickCell":
                    flag = HandlePrimitive.ChangePrimitiveNum(view.DGV, view.SFCBlock);
                    break;
                
                #region 编辑相关操作
                case "Ctrl+C":
                    flag = HandleEdit.Copy(view.DGV, view.SFCBlock);
                    break;
                case "Ctrl+V":
                    flag = HandleEdit.Paste(view.DGV, view.SFCBlock);
                    break;
                case "Ctrl+X":
                    flag = HandleEdit.Shear(view.DGV, view.SFCBlock);
                    break;
                case "Ctrl+Z":
                    flag = HandleEdit.Undo(view.SFCBlock);
                    break;
                case "Ctrl+Y":
                    flag = HandleEdit.Redo(view.SFCBlock);
                    break;
                #endregion

                #region 格式相关操作
                case "Arrange":
                    flag = HandleNodeTree.TranNodeTree(view.SFCBlock);
                    break;
                #endregion
            }
            if (flag)
            {
                // OperateDic is called only when the handler reported true, so an action that
                // fails or does nothing leaves OperateHistory untouched.
                view.SFCBlock.OperateHistory.OperateDic(view.SFCBlock.PrimitiveTree.PrimitiveDic);
            }
            HandleDGV.ReSize(view);         //表格容纳整个图并留出绘图行
            // The state is reset after every dispatch, so one stored state is handled by exactly
            // one call.
            ActionEnv.InitManualState();
            view.SFCBlock.CheckRule();
        }

        /// <summary>
        /// Without a GetProcessMonitor callback, the method returns before Monitor is replaced, so
        /// earlier results stay in place.
        /// </summary>
        internal static void MonitorProcess(SFCBlock sfcBlock)
        {
            //如果没有获取名称的方法，直接返回
            if (sfcBlock.GetProcessMonitor == null)
                return;

            Dictionary<Point, string> monitorPointAndName = new Dictionary<Point, string>(); //保存状态监视的点和对应变量名的字典
            List<string> Vars = new List<string>(); //保存所有需要监控的变量名
            Dictionary<Point, MonitorState> monitorResult = new Dictionary<Point, MonitorState>(); //保存每个点的监控状态

            //读取SFC块的所有图元列表
            Dictionary<Point, Primitive> PrimitiveDic = sfcBlock.PrimitiveTree.PrimitiveDic;
            //遍历图元列表，找到所有指定的变量
            foreach (Point P in PrimitiveDic.Keys)
            {
                // Only start and common nodes are monitored. Each is named "S" plus its Num, so a
                // node with Num 3 at Point(2, 4) is queried as S3.
                if (PrimitiveDic[P] is NodeStart || PrimitiveDic[P] is NodeCommon)
                {
                    GraphicsNode NodeTemp = PrimitiveDic[P] as GraphicsNode;
                    string varName = "S" + NodeTemp.Num.ToString();
                    monitorPointAndName.Add(P, varName);
                    // Nodes sharing a number share one query entry, but each of their cells still
                    // gets its own result below.
                    if (!Vars.Contains(varName))
                    {
                        Vars.Add(varName);
                    }
                }
            }

            //调用查询方法并储存返回结果
            Dictionary<string, bool> result = sfcBlock.GetProcessMonitor(Vars);
            bool bTemp;
            // A name missing from the callback's result gives ERR; otherwise true gives ON and
            // false gives OFF, so {S3: true} marks Point(2, 4) ON. The whole Monitor dictionary is
            // then replaced, so cells no longer holding a monitored node lose their old state.
            foreach (Point p in monitorPointAndName.Keys)
            {
                if (!result.TryGetValue(monitorPointAndName[p], out bTemp))
                {
                    monitorResult.Add(p, MonitorState.ERR);
                }
                else
                {
                    if (bTemp)
                    {
                        monitorResult.Add(p, MonitorState.ON);
                    }
                    else
                    {
                        monitorResult.Add(p, MonitorState.OFF);
                    }
                }
            }
            //SFC块更新监视结果
            sfcBlock.PrimitiveTree.Monitor = monitorResult;
        }
        #endregion
    }
}
